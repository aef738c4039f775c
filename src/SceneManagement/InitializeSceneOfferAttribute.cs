/*
 * Declares an empty marker attribute, allowed once per class and not inherited.
 */
using System;

namespace OBTAVEL.SceneManagement
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class InitializeSceneOfferAttribute : Attribute
    {
    }
}
