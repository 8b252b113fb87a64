using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace PriraLix.MobileErp.Models
{
    public static class Extensions
    {
        public const string RLM = "\u200F";
        public const string LRM = "\u200E";

        /// <summary>
        /// Return a deep copy of the object
        /// </summary>
        public static T Clone<T>(this T obj) where T : new()
        {
            // Copies public read/write properties into a new object; reference-type values are
            // shared, not duplicated.
            return ObjectClonerBase<T, T>.Clone(obj);
        }

        /// <summary>
        /// Builds a TDerived and fills only the properties declared on TBase.
        /// </summary>
        public static TDerived CloneBase<TBase, TDerived>(this TBase obj) where TBase : new() where TDerived : TBase
        {
            return ObjectClonerBase<TBase, TDerived>.Clone(obj);
        }

        /// <summary>
        /// Distinct by a key selector
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TIdentity>(this IEnumerable<T> source, Func<T, TIdentity> identitySelector)
        {
            return source.Distinct(By(identitySelector));
        }

        /// <summary>
        /// Compares objects based on the equality of the value returned by the given selector.
        /// </summary>
        public static IEqualityComparer<TSource> By<TSource, TIdentity>(Func<TSource, TIdentity> identitySelector)
        {
            return new DelegateComparer<TSource, TIdentity>(identitySelector);
        }

        private class DelegateComparer<T, TIdentity> : IEqualityComparer<T>
        {
            private readonly Func<T, TIdentity> identitySelector;

            public DelegateComparer(Func<T, TIdentity> identitySelector)
            {
                this.identitySelector = identitySelector;
            }

            public bool Equals(T x, T y)
            {
                return Equals(identitySelector(x), identitySelector(y));
            }

            public int GetHashCode(T obj)
            {
                // A selector that returns null throws here.
                return identitySelector(obj).GetHashCode();
            }
        }

        public static bool IsRTLString(this string s)
        {
            return s != null && s.ToCharArray().Any(c => IsRTLChar(c));
        }

        public static bool HasSymbols(this string s)
        {
            return s != null && s.ToCharArray().Any(c => char.IsPunctuation(c) || char.IsSymbol(c) || char.IsWhiteSpace(c));
        }

        public static bool StartsWithRTL(this string s)
        {
            if (s == null)
                return false;
            int length = s.Length;

            int i;
            // Leading whitespace is skipped so that only the first visible character decides.
            for (i = 0; i < length; ++i)
            {
                if (!char.IsWhiteSpace(s[i]))
                    break;
            }
            if (i >= length)
                return false;
            return IsRTLChar(s[i]);
        }

        public static bool IsRTLChar(this char c)
        {
            // Covers the Hebrew letters block and the Arabic block.
            return (c >= 0x5D0 && c <= 0x5EA) || (c >= 0x0600 && c <= 0x6FF);
        }

        /// <summary>
        /// An incredibly fast object cloner
        /// as it does not inspect the type's fields
        /// but their properties that should
        /// have accessors. 
        /// </summary>
        private static class ObjectClonerBase<TBase, TDerived> where TBase : new()
            where TDerived : TBase
        {
            /// <summary>
            /// Built once per type pair in the static constructor and reused for every clone.
            /// </summary>
            private static readonly Func<TBase, TDerived> cloner;

            /// <summary>
            /// Builds a copier function that copies all properties of the object from
            /// the input type to its derived type
            /// </summary>
            static ObjectClonerBase()
            {
                // the object's source a.k.a. the casted <in> object
                ParameterExpression param = Expression.Parameter(typeof(TBase), "in");

                // bind all the other object's properties to the source object's
                IEnumerable<MemberBinding> assignments = typeof(TBase).GetRuntimeProperties()
                    .Where(p => p.CanRead && p.CanWrite &&
                        p.SetMethod != null && !p.SetMethod.IsStatic && p.SetMethod.IsPublic)
                    .Select(p => Expression.Bind(p, Expression.Property(param, p)));

                cloner = Expression.Lambda<Func<TBase, TDerived>>
                (
                    Expression.MemberInit(Expression.New(typeof(TDerived)), assignments), new[] { param }
                ).Compile();
            }

            public static TDerived Clone(TBase obj)
            {
                return cloner(obj);
            }
        }


    }
}
