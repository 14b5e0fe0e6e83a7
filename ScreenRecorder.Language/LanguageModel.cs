namespace ScreenRecorder.Language
{
    /// <summary>
    /// 语言模型类，表示支持的语言信息
    /// </summary>
    public sealed class LanguageModel : System.IComparable<LanguageModel>
    {
        /// <summary>
        /// 语言值
        /// </summary>
        public int Val { get; set; }

        /// <summary>
        /// 字段名称
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// 显示名称（用于 UI 显示）
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 区域代码（ISO 语言代码）
        /// </summary>
        public string RegionCode { get; set; }

        /// <summary>
        /// 比较方法，按 FieldName 排序
        /// </summary>
        public int CompareTo(LanguageModel other)
        {
            // A non-null instance sorts after null.
            if (other == null)
            {
                return 1;
            }

            // Ordinal comparison sorts by character code, independent of culture; e.g.
            // "TraditionalChinese" sorts before "Turkish" because 'r' comes before 'u'.
            return string.Compare(FieldName, other.FieldName, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// 重写 ToString，返回显示名称
        /// </summary>
        public override string ToString()
        {
            // Lets list controls show the native language name without a display template.
            return DisplayName;
        }
    }
}
