/*
 * Holds a call context for template functions: the source object, its arguments, an optional row
 * position, and an outer scope to fall back to.
 */
namespace Briraria.Delo.Utils
{
    internal class FeStak : IDataSource
    {
        public object Source;
        public object[] Args;
        public IDataSource ExternalScope;
        public int? Position;
        public bool TryGetValue(object source, string expression, out object value, params object[] args)
        {
            value = null;
            if (expression == "$rownum" && Position != null)
            {
                value = Position.Value;
                return true;
            }
            int ix;
            // Numbers resolve by position: 0 is Source and n is Args[n-1], so "2" with three
            // arguments returns Args[1]. Any other name goes to ExternalScope.
            if (!int.TryParse(expression, out ix) || ix > ((Args == null) ? 0 : Args.Length))
            {
                if (ExternalScope != null)
                {
                    return ExternalScope.TryGetValue(source, expression, out value, args);
                }
                else
                {
                    return false;
                }
            }
            value = ix == 0 ? Source : Args[ix - 1];
            return true;
        }
    }
}
