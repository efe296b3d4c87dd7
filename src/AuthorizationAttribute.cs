/*
 * Constructing this attribute always throws an ApplicationException carrying the given text.
 */
using System;

namespace Web
{
    class AuthorizationAttribute : Attribute
    {
        public AuthorizationAttribute(string s)
        {
            throw new ApplicationException(s);
        }
    }
}
