namespace SolteZo.Model
{
    public enum ExcelHyperType
    {
        /// <summary>
        /// Whether a hyperlink points to an image or a file.
        /// </summary>
        Image, File//图片还是文件
    }
}
