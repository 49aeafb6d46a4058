/*
 * Empty class with only a do-nothing constructor; CustomInfoReading collects its instances.
 */
namespace TordeLio.OBTARO.Model.ModelExt
{
    public class CustReading
    {
        public CustReading()
        {

        }
    }
}
