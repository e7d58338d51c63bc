/*
 * Implementers expose one read-write flag, IsValid, for validation state.
 */
namespace SolteZo.ViewModel
{
    //添加一个接口，主要用处是增加一个IsValid属性，hold住异常是否合法的状况，不合法状态，按钮点击不了
    public interface IValidationExceptionHandler
    {
        bool IsValid { set; get; }
    }
}
