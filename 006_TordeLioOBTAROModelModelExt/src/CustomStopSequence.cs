/*
 * Pairs two nullable long values, cseqn and id, with no logic.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class CustomStopSequence
    {
        public long? cseqn { get; set;}

        public long? id { get; set; }
    }
}
