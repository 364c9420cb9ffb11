/*
 * Subclasses OdtProcessor without adding behaviour, passing any template path to its constructors.
 */
using Briraria.Delo.Utils.Composer.Processors;
namespace Briraria.Delo.Utils
{
    public class OdtComposer : OdtProcessor
    {
        public OdtComposer() : base(){}
        public OdtComposer(string templatePath) : base(templatePath) { }

    }
}
