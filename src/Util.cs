using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Helpers for objects, randomness, angles and collections, and the explosion damage.
/// </summary>
public static class Util
{
    private static readonly Dictionary<KeyValuePair<object, string>, float> _lastChanceTimes = new Dictionary<KeyValuePair<object, string>, float>();

    /// <summary>
    /// The object itself or its first descendant with the name, inactive ones included.
    /// </summary>
    public static GameObject FindChildInHierarchy(GameObject root, string name)
    {
        return FindCustomChildren(root, o => o.name == name).FirstOrDefault();
    }

    public static IEnumerable<GameObject> FindCustomChildren(GameObject root, Func<GameObject, bool> match)
    {
        if (match(root)) yield return root;
        foreach (Transform child in root.transform)
        {
            foreach (var found in FindCustomChildren(child.gameObject, match)) yield return found;
        }
    }

    public static GameObject AttachInstantiated(GameObject parent, string prefabName)
    {
        return AttachInstantiated(parent, (GameObject)Resources.Load(prefabName));
    }

    public static GameObject AttachInstantiated(GameObject parent, string prefabName, Vector3 position, Quaternion rotation)
    {
        var gameObject = AttachInstantiated(parent, prefabName);
        gameObject.transform.position = position;
        gameObject.transform.rotation = rotation;
        return gameObject;
    }

    public static GameObject AttachInstantiated(GameObject parent, GameObject prefab)
    {
        return SetParentAndReset((GameObject)UnityEngine.Object.Instantiate(prefab), parent);
    }

    /// <summary>
    /// Puts the child under the parent (or at the top with null), keeping its world place.
    /// </summary>
    public static GameObject SetParent(GameObject child, GameObject parent)
    {
        child.transform.SetParent(parent == null ? null : parent.transform, true);
        return child;
    }

    public static GameObject SetParentAndReset(GameObject child, GameObject parent)
    {
        SetParentAndReset(child.transform, parent.transform);
        return child;
    }

    /// <summary>
    /// Puts the child under the parent at the parent's own place and rotation.
    /// </summary>
    public static Transform SetParentAndReset(Transform child, Transform parent)
    {
        child.SetParent(parent, false);
        child.localPosition = Vector3.zero;
        child.localRotation = Quaternion.identity;
        return child;
    }

    public static GameObject GetParent(GameObject gameObject)
    {
        var parent = gameObject.transform.parent;
        return parent == null ? null : parent.gameObject;
    }

    public static GameObject MoveTo(GameObject gameObject, Vector3 position)
    {
        gameObject.transform.position = position;
        return gameObject;
    }

    public static GameObject MoveToLocal(GameObject gameObject, Vector3 localPosition, Quaternion localRotation)
    {
        gameObject.transform.localPosition = localPosition;
        gameObject.transform.localRotation = localRotation;
        return gameObject;
    }

    /// <summary>
    /// "a, b,c" as the list a, b, c.
    /// </summary>
    public static List<string> HumanListToList(string list)
    {
        return list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    public static float Range(float min, float max)
    {
        return Random.Range(min, max);
    }

    public static float PlusMinus(float range)
    {
        return Random.Range(-range, range);
    }

    /// <summary>
    /// True with the given percent chance.
    /// </summary>
    public static bool Chance(float percent)
    {
        return Random.value * 100 < percent;
    }

    /// <summary>
    /// Rolls the percent chance at most once per period for each owner and key; between rolls it
    /// is false.
    /// </summary>
    public static bool ChancePerTime(float percent, object owner, string key, float period)
    {
        var id = new KeyValuePair<object, string>(owner, key);
        float last;
        if (_lastChanceTimes.TryGetValue(id, out last) && Time.time - last < period) return false;
        _lastChanceTimes[id] = Time.time;
        return Chance(percent);
    }

    /// <summary>
    /// The value changed by up to the randomness as a fraction of it, either way.
    /// </summary>
    public static float ApplyRandomness(float value, float randomness)
    {
        return value * (1 + PlusMinus(randomness));
    }

    /// <summary>
    /// A random point in the horizontal unit circle.
    /// </summary>
    public static Vector3 RandomInCircle()
    {
        var point = Random.insideUnitCircle;
        return new Vector3(point.x, 0, point.y);
    }

    /// <summary>
    /// The horizontal unit vector at the angle in degrees.
    /// </summary>
    public static Vector3 InCircle(float angle)
    {
        return new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad));
    }

    public static T RandomFrom<T>(this IEnumerable<T> items)
    {
        var list = items.ToList();
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A key picked with the chance of its weight over the sum; a zero weight is never picked.
    /// </summary>
    public static T RandomByWeights<T>(Dictionary<T, float> weights)
    {
        var roll = Random.value * weights.Values.Sum();
        foreach (var pair in weights.Where(p => p.Value > 0))
        {
            if (roll < pair.Value) return pair.Key;
            roll -= pair.Value;
        }
        return weights.Last(p => p.Value > 0).Key;
    }

    public static void Shuffle<T>(this List<T> list)
    {
        for (var i = list.Count - 1; i > 0; i--)
        {
            var j = Random.Range(0, i + 1);
            var item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }

    public static List<T> CloneAsShuffledList<T>(this IEnumerable<T> items)
    {
        var list = items.ToList();
        list.Shuffle();
        return list;
    }

    public static HashSet<T> ToHashSet<T>(IEnumerable<T> items)
    {
        return new HashSet<T>(items);
    }

    public static Vector3 VectorsAverage<T>(IEnumerable<T> items, Func<T, Vector3> vector)
    {
        var sum = Vector3.zero;
        var count = 0;
        foreach (var item in items)
        {
            sum += vector(item);
            count++;
        }
        return count == 0 ? sum : sum / count;
    }

    /// <summary>
    /// Whether an obstacle stands within the radius of the way between the two points.
    /// </summary>
    public static bool AnyObstaclesSphere(Vector3 from, Vector3 to, float radius)
    {
        return Physics.CheckCapsule(from, to, radius, Const.MaskObstacles);
    }

    public static void ExplosionDealsDamage(float damage, float minDamage, float impulse, WeaponData.AmmoType ammoType,
        Vector3 center, float radius, float innerRadius, Character attacker, GameObject ignored, float damagePercent,
        Func<Character, bool> filter, Action<Character, float> onDamage)
    {
        ExplosionDealsDamage(damage, minDamage, impulse, ammoType, center, radius, innerRadius, attacker, ignored, damagePercent, filter, onDamage, true);
    }

    /// <summary>
    /// Damages every living character that the filter accepts within the radius of the centre:
    /// the full damage (times damagePercent / 100) within innerRadius, falling to minDamage at the
    /// radius; with throughCoversBlocked, one behind an obstacle is spared. Rigidbodies within the
    /// radius are pushed away by impulse.
    /// </summary>
    public static void ExplosionDealsDamage(float damage, float minDamage, float impulse, WeaponData.AmmoType ammoType,
        Vector3 center, float radius, float innerRadius, Character attacker, GameObject ignored, float damagePercent,
        Func<Character, bool> filter, Action<Character, float> onDamage, bool throughCoversBlocked)
    {
        foreach (var character in Singleton<MissionManager>.Instance.CurrentSceneInfo.Hive.characters.ToList())
        {
            var distance = Vector3.Distance(character.Center(), center);
            if (distance > radius || !character.IsAlive() || character.gameObject == ignored || !filter(character)) continue;
            if (throughCoversBlocked && Physics.Linecast(center, character.Center(), Const.MaskObstacles)) continue;
            var part = radius <= innerRadius ? 0 : Mathf.Clamp01((distance - innerRadius) / (radius - innerRadius));
            var dealt = Mathf.Lerp(damage, minDamage, part) * damagePercent / 100;
            character.Damage(new DamageInfo { damage = dealt, killer = attacker, ammoType = ammoType });
            if (onDamage != null) onDamage(character, dealt);
        }
        foreach (var collider in Physics.OverlapSphere(center, radius))
        {
            var body = collider.attachedRigidbody;
            if (body != null) body.velocity += (collider.bounds.center - center).normalized * impulse;
        }
    }

    public static Quaternion MoveTowards(Quaternion from, Quaternion to, float maxDegrees)
    {
        return Quaternion.RotateTowards(from, to, maxDegrees);
    }

    /// <summary>
    /// The angle in degrees brought into (-180, 180].
    /// </summary>
    public static float NormAngle(this float angle)
    {
        angle = Mathf.Repeat(angle, 360);
        return angle > 180 ? angle - 360 : angle;
    }

    public static Vector3 ZeroY(this Vector3 vector)
    {
        return new Vector3(vector.x, 0, vector.z);
    }

    public static T FirstOfType<T>(this IEnumerable items) where T : class
    {
        return items.OfType<T>().FirstOrDefault();
    }

    public static T FirstOfType<T, TBase>(this IEnumerable<TBase> items) where T : class, TBase
    {
        return items.OfType<T>().FirstOrDefault();
    }

    public static Color ColorFromBytes(byte r, byte g, byte b, byte a)
    {
        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Goes from min to max and back once a period; smooth eases at the turns.
    /// </summary>
    public static float PingPong(float time, float period, float min, float max, bool smooth)
    {
        var part = Mathf.PingPong(2 * time / period, 1);
        if (smooth) part = (1 - Mathf.Cos(part * Mathf.PI)) / 2;
        return min + (max - min) * part;
    }

    public static string WithoutPrefix(this string text, string prefix)
    {
        return text.StartsWith(prefix) ? text.Substring(prefix.Length) : text;
    }

    /// <summary>
    /// Runs the action when the character is a T.
    /// </summary>
    public static void ifType<T>(this Character character, Action<T> action) where T : Character
    {
        var typed = character as T;
        if (typed != null) action(typed);
    }
}
