/*
 * Resolves a binding expression against an object by trying, in turn, an array index, a public
 * property by name, an Entity-prefixed string indexer, a string-keyed Item indexer and an
 * ICustomTypeDescriptor property. It throws NotImplementedException when none of these applies.
 */
namespace System.Web.UI
{
    /// <summary>
    /// Замена DataBinder для net core
    /// </summary>
    internal static class DataBinder
    {
        public static Object Eval(Object source, String expression)
        {
            if (source == null)
            {
                // A null source yields null for any expression, before the expression is looked
                // at.
                return null;
            }

            // массив
            if (expression.StartsWith("["))
            {
                // Drops the outer brackets, so "[3]" becomes "3"; a source that is not an array
                // falls through to the later checks.
                var index = expression.Substring(1, expression.Length - 2);
                if (source is Array)
                {
                    return ((Array)source).GetValue(Convert.ToInt32(index));
                }
            }

            // свойство
            var prop = source.GetType().GetProperty(expression);
            if (prop != null)
            {
                return prop.GetValue(source);
            }

            if (expression.StartsWith("Entity["))
            {
                source = source.GetType().GetProperty("Entity").GetValue(source);
                // For Entity["Code"], the source becomes the value of the Entity property and the
                // expression becomes ["Code"], which the indexer step then handles.
                expression = expression.Substring(expression.IndexOf("["));
            }

            // индексированное свойство
            if (expression.StartsWith("["))
            {
                prop = source.GetType().GetProperty("Item", typeof(object), new[] { typeof(string) });
                if (prop != null)
                {
                    // Strips a bracket and a quote from each end, so ["Code"] gives Code.
                    var index = expression.Substring(2, expression.Length - 4);
                    return prop.GetValue(source, new Object[] { index });
                }
            }

            // динамический контекст
            var customTypeDescriptor = source as System.ComponentModel.ICustomTypeDescriptor;
            if (customTypeDescriptor != null)
            {
                // Matches the property name ignoring case.
                var propTypDescriptor = customTypeDescriptor.GetProperties().Find(expression, true);
                if (propTypDescriptor != null)
                {
                    return propTypDescriptor.GetValue(source);
                }
            }

            throw new NotImplementedException(
                $"Eval '{source.GetType()}'{expression}' не реализован");
        }
    }
}
