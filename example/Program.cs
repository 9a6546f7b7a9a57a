using System;

/// <summary>
/// The engine's part: it will make the objects of one small mission and run its frames.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.WriteLine("The mission is not set up yet.");
    }
}
