/*
 * Obsolete alias of DocxProcessor; both constructors pass straight through to the base.
 */
using Briraria.Delo.Utils.Composer.Processors;

namespace Briraria.Delo.Utils
{
    [Obsolete("Устаревшая технология!")]
    public class DocxComposer : DocxProcessor
    {
        public DocxComposer() : base() { }
        public DocxComposer(string templatePath) : base(templatePath) { }
    }
}
