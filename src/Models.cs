/*
 * Plain data holders that give a recipient separate official and personal To, CC and BCC strings.
 */
namespace Violet.Communication.Services
{
    public class ToCcBcc
    {
        public string To;
        public string CC;
        public string BCC;
    }

    public class Recipient
    {
        public ToCcBcc officialAddress;
        public ToCcBcc personalAddress;
    }
}
