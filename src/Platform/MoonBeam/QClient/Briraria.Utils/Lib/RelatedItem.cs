using System;

namespace Briraria.Delo.Utils
{
    class RelatedItem
    {
        public string Value { get; set; }

        /// <summary>
        /// Положительное или отрицательное направление вычисления
        /// </summary>
        public int Direction = 1;

        /// <summary>
        /// Нужно ли пропустить значение параметра
        /// </summary>
        public bool? Skip { get; set; }

        /// <summary>
        /// Получение результирующего значения параметра. Если Skip установлен, вернет пустую строку, иначе -- Value
        /// </summary>
        /// <returns>String implemetation</returns>
        public override string ToString()
        {
            if (Skip.HasValue && Skip.Value)
                return "";
            return Value;
        }

        /// <summary>
        /// Рассчитать свойство Skip для параметра по индексу для массива parms
        /// </summary>
        /// <param name="pos">Текущая позиция</param>
        /// <param name="parms">Параметры</param>
        public virtual void CalculateSkip(int pos, Object[] parms)
        {
            // Steps from pos in Direction over neighbouring RelatedItems. With Direction -1, parms
            // {"x", item, item} and pos 2, the walk stops at "x", so Skip is false.
            int i = pos;
            while (i >= 0 && i < parms.Length && parms[i] is RelatedItem)
                i += Direction;
            // With a step of 1 or -1 the walk ends at -1 or parms.Length. Both count as skip and
            // are tested before parms[i] is read.
            Skip = i < 0 || i == parms.Length || !IsValued(parms[i]);
        }

        protected bool IsValued(object v)
        {
            // Empty strings and empty eStrings count as no value.
            return v != null && !(v is string && ((string)v).Length == 0) &&
                   !(v is eString && ((eString)v).Source.Length == 0);
        }
    }
}
