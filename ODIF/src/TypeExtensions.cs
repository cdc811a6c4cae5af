/*
 * Finds each T for which a type is or implements IList<T>, so List<int> yields int.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ODIF
{
    public static class TypeExtensions
    {
        public static IEnumerable<System.Type> GetInterfacesAndSelf(this System.Type type)
        {
            if (type == null)
                throw new ArgumentNullException();

            // A class can never be IList<> itself, so only an interface adds its own type.
            if (type.IsInterface)
                return new[] { type }.Concat(type.GetInterfaces());
            else
                return type.GetInterfaces();
        }

        /// <summary>
        /// This is an iterator, so a null type throws only once enumeration starts.
        /// </summary>
        public static IEnumerable<System.Type> GetIListItemTypes(this System.Type type)
        {
            foreach (var intType in type.GetInterfacesAndSelf())
            {
                if (intType.IsGenericType && intType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    yield return intType.GetGenericArguments()[0];
                }
            }
            yield break;
        }
    }
}
