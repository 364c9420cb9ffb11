using System;
using System.Globalization;
using System.Reflection;


namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Связыватель с неявным приведением типов для reflection
    /// </summary>
    public class FunctionBinder: Binder
    {
        #region  Constructors
        /// <summary>
        /// Конструктор класса FunctionBinder
        /// </summary>
        public FunctionBinder()
        {
        }
        #endregion

        #region Public methods.
        /// <summary>
        /// Выбирает поле, к типу которого приводится значение.
        /// </summary>
        /// <returns>Найденное поле или null</returns>
        public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            // The first field whose type accepts the value wins, in array order. A null value
            // always takes the first field.
            for (int i = 0; i < match.Length; i++)
            {
                // Convert.ChangeType throws rather than returning null when a value cannot be
                // parsed, such as "abc" for an int field. Such a mismatch surfaces as an
                // exception, not as a skipped candidate.
                if (value == null || ChangeType(value, match[i].FieldType, culture) != null)
                {
                    return match[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Выбирает метод по количеству и типам аргументов с учетом имен параметров.
        /// </summary>
        /// <returns>Найденный метод или null</returns>
        public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] match, ref object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] names, out object state)
        {
            // Создаем новый объект с состоянием.
            BinderState myBinderState = new BinderState();

            // Сохраняем текущий порядок аргументов.
            object[] originalArgs = new object[args.Length];
            // The copy is taken before any reordering so ReorderArgumentArray can restore the
            // caller's order after the call.
            args.CopyTo(originalArgs, 0);
            myBinderState.args = originalArgs;

            // Состояние возвращается через out-параметр state.
            state = myBinderState;

            if (match == null)
            {
                throw new ArgumentNullException();
            }

            // Находим методы, количество параметров которых соответствует 
            // количеству аргументов.
            for (int i = 0; i < match.Length; i++)
            {
                int count = 0;

                ParameterInfo[] parameterInfo = match[i].GetParameters();
                // The first method with the right parameter count and convertible arguments wins.
                // There is no ranking, and optional or params parameters are not considered.
                if (args.Length == parameterInfo.Length)
                {
                    // Переопределяем порядок аргументов, 
                    for (int j = 0; j < args.Length; j++)
                    {
                        if (names != null)
                        {
                            // This check runs only once a candidate with the right count is found.
                            // If none exists, mismatched names give null without an error.
                            if (names.Length != args.Length)
                                throw new ArgumentException("names and args must have the same number of elements.");

                            // Определяем по именам параметров необходимый порядок аргументов.
                            for (int k = 0; k < names.Length; k++)
                            {
                                // Parameter names are compared case-sensitively.
                                if (String.Compare(parameterInfo[j].Name, names[k].ToString()) == 0)
                                {
                                    // Values come from the saved copy, since args may already be
                                    // reordered for an earlier rejected candidate. A parameter
                                    // whose name is not in names keeps whatever args holds.
                                    args[j] = myBinderState.args[k];
                                }
                            }
                        }

                        // Если ChangeType возвращает null для непустого аргумента, переходим к следующему методу.
                        if (args[j] != null && ChangeType(args[j], parameterInfo[j].ParameterType, culture) == null)
                            break;
                        count++;
                    }
                    if (count == args.Length)
                    {
                        return match[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Метод обеспечивает неявное приведение типов.
        /// </summary>
        public override object ChangeType(object value, Type myChangeType, CultureInfo culture)
        {
            if (value != null && CanConvertFrom(value.GetType(), myChangeType))
            {
                // An instance of the target type passes unchanged. Otherwise Convert.ChangeType
                // may throw FormatException, InvalidCastException or OverflowException.
                return myChangeType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, myChangeType);
            }
            else
            {
                // A null value also returns null, so callers test for null arguments before
                // calling.
                return null;
            }
        }

        /// <summary>
        /// Восстанавливает исходный порядок аргументов.
        /// </summary>
        public override void ReorderArgumentArray(ref object[] args, object state)
        {
            ((BinderState)state).args.CopyTo(args, 0);
            return;
        }

        /// <summary>
        /// Обеспечивает выбор метода из переданного массива.
        /// </summary>
        /// <param name="match">Массив методов, на основе анализа которого осуществляется выбор.</param>
        /// <returns>Найденный метод или null</returns>
        public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[] modifiers)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            // Создаем переменную для анализа поиска метода. 
            int count;

            // Находим методы, количество параметров которых соответствует
            // количеству аргументов.
            for (int i = 0; i < match.Length; i++)
            {
                count = 0;

                ParameterInfo[] parameterInfo = match[i].GetParameters();

                // Only an exact parameter count is accepted, and the first fit in array order is
                // returned.
                if (types.Length == parameterInfo.Length)
                {
                    // Анализируем каждый параметр.
                    for (int j = 0; j < types.Length; j++)
                    {
                        // Если тип параметра не подходит, переходим к следующему методу.
                        if (!CanConvertFrom(types[j], parameterInfo[j].ParameterType))
                            break;
                        count++;
                    }

                    // Если все параметры соответствуют, возвращаем метод.
                    if (count == types.Length)
                    {
                        return match[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Обеспечивает выбор свойства из массива.
        /// </summary>
        /// <returns>Найденное свойство или null</returns>
        public override PropertyInfo SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers)
        {
            if (match == null)
            {
                throw new ArgumentNullException(nameof(match));
            }

            // Создаем переменную для анализа поиска свойства.
            int count;

            // Находим свойства, количество параметров которых  
            // соответствует количеству аргументов.
            for (int i = 0; i < match.Length; i++)
            {
                count = 0;

                ParameterInfo[] parameterInfo = match[i].GetIndexParameters();
                // Index parameters are matched by count and type, then the property type must
                // accept returnType. A null returnType accepts any property.
                if (indexes.Length == parameterInfo.Length)
                {
                    // Анализируем каждый параметр
                    for (int j = 0; j < indexes.Length; j++)
                    {
                        if (!CanConvertFrom(indexes[j], parameterInfo[j].ParameterType))
                            break;
                        count++;
                    }

                    // Если все параметры и тип возвращаемого значения соответствуют, 
                    // возвращаем свойство.
                    if (count == indexes.Length &&
                       CanConvertFrom(returnType, match[i].PropertyType))
                    {
                        return match[i];
                    }
                }
            }
            return null;
        }
        #endregion

        #region Private method

        /// <summary>
        /// Проверяет возможность преобразования типов: к базовому типу, через IConvertible
        /// или из object, которым обозначается пустой аргумент.
        /// </summary>
        private bool CanConvertFrom(Type type1, Type type2)
        {
            // A null or object source type is treated as unknown and accepted. Any two
            // IConvertible types pass, such as string to int, so the actual conversion can still
            // fail later.
            return type1 == null || type1 == typeof (Object) || type2.IsAssignableFrom(type1)
                || typeof (IConvertible).IsAssignableFrom(type1) && typeof (IConvertible).IsAssignableFrom(type2);
        }
        #endregion

        #region Private class
        /// <summary>
        /// Carries the caller's original argument order from BindToMethod to ReorderArgumentArray.
        /// </summary>
        private class BinderState
        {
            public object[] args;
        }
        #endregion
    }
}
