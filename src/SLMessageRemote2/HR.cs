namespace SLMessageRemote2
{
    public class HR
    {
        public const int E_FAIL = unchecked((int)0x80004005);

        public const int S_OK = unchecked((int)0);

        public const int S_FALSE = unchecked((int)1);
    }
}
