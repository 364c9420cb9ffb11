/*
 * Container element that adds to a Field the nodes of its opening marker (Head) and of its closing
 * marker (End). Both lists are created empty on first read. ExpandRange fills Head with the start
 * nodes and End with the single closing node.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer.Elements
{
    public class Range : Field, IReportElementContainer
    {
        private List<XNode> _head;
        /// <summary>
        /// Шаблон для заглавной строки таблицы
        /// </summary>
        public List<XNode> Head
        {
            get
            {
                return _head ?? (_head = new List<XNode>());
            }
            set
            {
                _head = value;
            }
        }

        private List<XNode> _end;
        /// <summary>
        /// Завершающий элемент размеченной области
        /// </summary>
        public List<XNode> End
        {
            get
            {
                return _end ?? (_end = new List<XNode>());
            }
            set
            {
                _end = value;
            }
        }
    }
}
