/*
 * Report element backed by a list of template XML nodes plus the marker text read from them.
 * DataMember and Element are derived from Content lazily and cached. Setting Content clears only
 * the DataMember cache.
 */
using Briraria.Delo.Utils.Composer.Helpers;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer.Elements
{
    public class Field : IReportElement
    {
        private string _content;

        public int Depth { get; set; }

        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Clears the cached name so the next DataMember read re-parses the new content.
                _dataMember = null;
                _content = value;
            }
        }
        
        private string _dataMember;
        /// <summary>
        /// Имя подлежащее замене, то есть содержимое между {}
        /// </summary>
        public string DataMember
        {
            get
            {
                // Computed on first read from Content and throws if Content has no braces. A value
                // set explicitly is used until Content changes.
                return _dataMember
                    ?? (_dataMember = Constants.Field.DataMember(Content));
            }
            set
            {
                _dataMember = value;
            }
        }

        /// <summary>
        /// Оттиск размеченной области
        /// </summary>
        private List<XNode> _template;
        /// <summary>
        /// Копия размеченной области
        /// </summary>
        public List<XNode> Template
        {
            get
            {
                return _template ?? (_template = new List<XNode>());
            }
            set
            {
                _template = value;
            }
        }

        private FieldType? _element;
        public FieldType Element
        {
            get
            {
                // Classified once and cached. A later change to Content keeps the old type unless
                // Element is set.
                return _element 
                    ?? (_element = ElementHelper.Element(Content)).Value;
            }
            set
            {
                _element = value;
            }
        }
    }
}
