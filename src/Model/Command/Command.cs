/*
 * Generic command: a typed payload array added to the 16-bit ID held by CommandBase.
 */
namespace SolteZo.Model.Command
{
    class Command<T> : CommandBase
    {

        public Command(ushort id, T[] content)
            : base(id)
        {
            CommandContent = content;
        }

        public T[] CommandContent { get; set; }
    }
}
