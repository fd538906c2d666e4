/*
 * Copies properties from a TIn object into a new TOut by matching names, using a delegate built
 * once per type pair from an expression tree and then reused. For each writable property of TOut,
 * the TIn property with the same name is read and assigned in an object initializer; Trans only
 * calls the cached delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;


namespace Calnoren.Common.Model
{
    public static class TransExpV2<TIn, TOut>
    {
        /// <summary>
        /// Built by the static initializer on first use of this type pair. If TIn lacks a property
        /// that TOut can write, the build throws and the type pair cannot be used.
        /// </summary>
        private static readonly Func<TIn, TOut> cache = GetFunc();
        private static Func<TIn, TOut> GetFunc()
        {
            ParameterExpression parameterExpression = Expression.Parameter(typeof(TIn), "p");
            List<MemberBinding> memberBindingList = new List<MemberBinding>();

            foreach (var item in typeof(TOut).GetProperties())
            {
                if (!item.CanWrite)
                    continue; 
                MemberExpression property = Expression.Property(parameterExpression, typeof(TIn).GetProperty(item.Name));
                MemberBinding memberBinding = Expression.Bind(item, property);
                memberBindingList.Add(memberBinding);

            }
            // Expression.New needs TOut to have a public parameterless constructor.
            MemberInitExpression memberInitExpression = Expression.MemberInit(Expression.New(typeof(TOut)), memberBindingList.ToArray());
            Expression<Func<TIn, TOut>> lambda = Expression.Lambda<Func<TIn, TOut>>(memberInitExpression, new ParameterExpression[] { parameterExpression });
            return lambda.Compile();
        }

        public static TOut Trans(TIn tIn)
        {
            // The copy is shallow: reference-typed property values are shared between tIn and the
            // result.
            return cache(tIn);
        }
    }
}
