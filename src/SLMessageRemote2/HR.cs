namespace SLMessageRemote2
{
    public class HR
    {
        public const int E_FAIL = unchecked((int)0x80004005);

        public const int S_OK = 0;

        public const int S_FALSE = 1;
    }
}
