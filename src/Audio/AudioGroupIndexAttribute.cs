using System;
using UnityEngine;

namespace OBTAVEL.Audio
{
    /// <summary>
    /// Marks an integer field that holds the index of an audio group.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class AudioGroupIndexAttribute : PropertyAttribute
    {
    }
}
