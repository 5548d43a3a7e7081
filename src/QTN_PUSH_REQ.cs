/*
 * Holds a market ID and an instrument ID as two public string fields.
 */
namespace GoldTrade.Common
{
    public class QTN_PUSH_REQ
    {
        public  string  marketID;
        public  string  instID;

    }
}
