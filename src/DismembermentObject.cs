/*
 * A component that only stores a dismemberment type on an object; its Start and OnDestroy do
 * nothing.
 */
using System;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

using Regex = System.Text.RegularExpressions.Regex;
using Match = System.Text.RegularExpressions.Match;

using UnityEngine;
 
public class DismembermentObject : MonoBehaviour {
 
  public DismembermentType mType;
 
  void Start() {
  }

  void OnDestroy() {
  }
}
