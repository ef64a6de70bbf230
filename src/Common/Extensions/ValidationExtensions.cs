/*
 * Guard helpers that throw SasException with the caller's message when a value fails a check. Each
 * check returns normally when the value passes, so callers chain several guards before doing their
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Secure.Auth.Suite.Common.Models;

namespace Secure.Auth.Suite.Common.Extensions
{
    public static class ValidationExtensions
    {
        public static void ThrowIfNullOrEmpty(this string value, string errorMessage)
        {
            if (string.IsNullOrEmpty(value))
                throw new SasException(message: errorMessage);
        }

        public static void ThrowIfNullOrEmpty(this Guid value, string errorMessage)
        {
            // An all-zero Guid, which equals default, counts as empty.
            if (value == default)
                throw new SasException(message: errorMessage);
        }
        
        public static void ThrowIfNullOrEmpty<T>(this ICollection<T> value, string errorMessage)
        {
            // A null collection and a collection with no items both throw.
            if (value == null || !value.Any())
                throw new SasException(message: errorMessage);
        }

        public static void ThrowIfNull(this object value, string errorMessage)
        {
            if (value == null)
                throw new SasException(message: errorMessage);
        }
        
        public static void ThrowIfNotNull(this object value, string errorMessage)
        {
            if (value != null)
                throw new SasException(message: errorMessage);
        }

        public static void ThrowIfSucceeds(this bool value, string errorMessage)
        {
            // Reuses ThrowIfFails with the value inverted, so it throws when the value is true.
            ThrowIfFails(!value, errorMessage);
        }
        
        public static void ThrowIfFails(this bool value, string errorMessage)
        {
            if (!value)
                throw new SasException(message: errorMessage);
        }
    }
}
