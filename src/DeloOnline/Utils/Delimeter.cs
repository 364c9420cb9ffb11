namespace Briraria.Delo.Utils
{
    /// <summary>
    /// Разделители блоков подстановки или условного форматирования /Parts
    /// Из-за строгой иерархии разделён на классы-очереди
    /// </summary>
    internal class Delimeter : RelatedItem
    {
        /// <summary>
        /// Rules of skipping parts.
        /// Rule 1:If all items between previous and current delimeter are nulls (equal to false) previous delimeter skipped.
        /// Rule 2:Next delimeter is skipped if previous delimeter is skipped.
        /// Summary:
        /// +++---+++*-+|---*{* -| - | skip delimeter
        /// *=item, {=start part,|=delimeter,-=empty item
        /// </summary>
        public override void CalculateSkip(int pos, object[] v)
        {
            // Valued items are counted between consecutive delimiters, and the count resets at
            // every delimiter.
            Delimeter LastDelimeter = null;
            bool NotEmpty = false;
            for (int i = 0; i < v.Length; i++)
            {
                var delimeter = v[i] as Delimeter;

                // if item
                if (delimeter == null)
                {
                    // Other related markers neither count as values nor reset the count.
                    if (!(v[i] is RelatedItem))
                    {
                        // if not empty
                        NotEmpty = NotEmpty || IsValued(v[i]);
                    }
                }
                else
                {
                    if (!NotEmpty)
                    {
                        // rule 1
                        delimeter.Skip = true;
                    }
                    else
                    {
                        // Only delimiters that are kept are remembered, so rule 2 can skip the
                        // last kept one.
                        LastDelimeter = delimeter;
                    }

                    NotEmpty = false;
                }
            }

            // With nothing valued after the last delimiter, no trailing separator is emitted:
            // "a|b|" skips the second delimiter.
            if (LastDelimeter != null && !NotEmpty)
            {
                // rule 2
                LastDelimeter.Skip = true;
            }
        }
    }
}
