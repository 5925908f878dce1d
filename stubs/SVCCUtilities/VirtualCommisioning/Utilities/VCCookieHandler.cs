// Stand-in for the utilities library's VCCookieHandler: hands out unique numeric ids (cookies).
using System.Collections.Generic;

namespace Siemens.VirtualCommisioning.Utilities
{
    /// <summary>
    /// Hands out ids that are unique while in use: each <see cref="FreeCookie"/> read takes the
    /// lowest id, from the first id on, that is not taken; <see cref="ReleaseCookie"/> gives an id
    /// back so it can be handed out again. Thread safe.
    /// </summary>
    public class VCCookieHandler
    {
        private readonly uint _firstCookie;
        private readonly HashSet<uint> _cookiesInUse = new HashSet<uint>();
        private readonly object _lock = new object();

        /// <summary>
        /// Creates a handler whose ids start at firstCookie.
        /// </summary>
        /// <param name="firstCookie">The lowest id handed out.</param>
        public VCCookieHandler(uint firstCookie)
        {
            _firstCookie = firstCookie;
        }

        /// <summary>
        /// Takes the lowest free id and marks it as in use.
        /// </summary>
        public uint FreeCookie
        {
            get
            {
                lock (_lock)
                {
                    uint cookie = _firstCookie;
                    while (_cookiesInUse.Contains(cookie))
                    {
                        cookie++;
                    }
                    _cookiesInUse.Add(cookie);
                    return cookie;
                }
            }
        }

        /// <summary>
        /// Gives an id back.
        /// </summary>
        /// <param name="cookie">An id handed out before.</param>
        /// <returns>False when the id was not in use.</returns>
        public bool ReleaseCookie(uint cookie)
        {
            lock (_lock)
            {
                return _cookiesInUse.Remove(cookie);
            }
        }
    }
}
