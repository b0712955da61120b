/*
 * Carries no message or inner exception; callers can tell it apart only by type.
 */
using System;

namespace AIOTV2.Classes.Helper
{
    public class NAKResponseException : Exception
    {
        public NAKResponseException()
        {

        }
    }
}
