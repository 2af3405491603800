namespace PELVEMEX.CookieHandler
{
    using System;

    internal struct CONSTANT
    {
        public const uint COOKIE_SIGNATURE = 0x4D504851;
        public const int COOKIE_EXP_DELTA = 24;
    }
    
    //
    // The COOKIE_TYPE enum specifies the typeID of the cookie to simplify access
    //
    [Serializable]
    public enum COOKIE_TYPE
    {
        /// <summary>
        /// Members take the implicit values 0 to 5 in order. Because the enum is serializable,
        /// reordering them changes stored values.
        /// </summary>
        COOKIETYPE_AUTHCOOKIE,
        COOKIETYPE_COOKIE,
        COOKIETYPE_SYNC_UPDATES,
        COOKIETYPE_FILE_LOC,
        COOKIETYPE_NONE,
        COOKIETYPE_MAX
    };
}
