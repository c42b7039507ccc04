// Stand-in for the game's Tameable and Procreation: taming a creature and its breeding.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Tameable : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Tame()
    {
        Character character = GetComponent<Character>();
        if (character == null || character.IsTamed())
        {
            return;
        }
        character.SetTamed(true);
        System.Console.WriteLine(character.m_name + " is tamed");
    }
}

public class Procreation : MonoBehaviour
{
    // Called when offspring is born.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetPregnancy()
    {
    }
}
