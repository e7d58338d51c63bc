/*
 * Holds only a 16-bit command ID, set by the constructor and changeable afterward.
 */
namespace SolteZo.Model.Command
{
    class CommandBase
    {
        public CommandBase(ushort id)
        {
            CommandId = id;
        }

        public ushort CommandId { get; set; }
    }
}
