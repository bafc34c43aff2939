using System;

namespace TELRAVIK.Infrastructure.Enum
{
    public static class EnumUtil
    {
        /// <summary>
        /// Get display description attribute value from enum field value.
        /// </summary>
        /// <typeparam name="T">The type of the enumeration.</typeparam>
        /// <param name="enumerationValue">The enumeration value.</param>
        /// <returns>Description of field  if found. If not returns first enumerationValue found. </returns>
        public static string GetDescription<T>(T enumerationValue)
where T : struct
        {
            Type type = enumerationValue.GetType();
            // The struct constraint also admits non-enum value types, so the enum check happens at
            // run time and throws ArgumentException.
            if (!type.IsEnum)
            {
                throw new ArgumentException(String.Format("Must be of Enum type.", type.Name));
            }

            return ((System.Enum)(object)enumerationValue).GetDescription();
        }
    }
}
