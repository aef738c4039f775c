using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL.Resource
{
    /// <summary>
    /// Something loaded from Resources or a URL by a coroutine.
    /// </summary>
    public abstract class LoadableObject
    {
        public readonly string identifier;

        protected LoadableObject(string identifier)
        {
            this.identifier = identifier;
        }

        public abstract float progress { get; }

        protected abstract IEnumerator GetInstruction();

        public Coroutine Load()
        {
            return CoroutineHandler.Start(GetInstruction());
        }

        /// <summary>
        /// True when the identifier is an absolute http or https URL.
        /// </summary>
        public bool IsValidURL()
        {
            Uri uri;
            return Uri.TryCreate(identifier, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
