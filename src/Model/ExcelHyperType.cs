/*
 * Two values, Image and File, with their default numbers 0 and 1.
 */
namespace SolteZo.Model
{
    public enum ExcelHyperType
    {
        Image, File//图片还是文件
    }
}
