/*
 * Result codes with AUD_SUCCESS as 0 and errors from 1 upward, split into separate numeric ranges.
 */
namespace SolteRen
{
    public enum Result
    {
        /// <summary>
        /// Success is 0, the default of an unset Result field, so an uninitialised value reads as
        /// success.
        /// </summary>
        AUD_SUCCESS = 0,
        AUD_ERR_DONE = 1,
        AUD_ERR_SYSTEM = 2,
        AUD_ERR_INVALIDPARAMETER = 3,
        AUD_ERR_INVALIDDATA = 4,
        AUD_ERR_INVALIDSTATE = 5,
        AUD_ERR_NOMEMORY = 6,
        AUD_ERR_INTERRUPTED = 7,
        AUD_ERR_TRUNCATED = 8,
        AUD_ERR_NOTSUPPORTED = 9,
        AUD_ERR_TIMEDOUT = 10,
        AUD_ERR_NOTFOUND = 11,
        AUD_ERR_DNSSDFAIL = 12,
        AUD_ERR_RANGE = 13,
        AUD_ERR_POLICY = 14,
        AUD_ERR_VERSION = 15,
        AUD_ERR_CANCELLED = 16,
        AUD_ERR_CLOSING = 17,
        AUD_ERR_ACCES = 18,
        AUD_ERR_ADDRINUSE = 19,
        AUD_ERR_ADDRNOTAVAIL = 20,
        AUD_ERR_AFNOSUPPORT = 21,
        AUD_ERR_ALREADY = 22,
        AUD_ERR_BADF = 23,
        AUD_ERR_CONNABORTED = 24,
        AUD_ERR_CONNREFUSED = 25,
        AUD_ERR_CONNRESET = 26,
        AUD_ERR_DESTADDRREQ = 27,
        AUD_ERR_FAULT = 28,
        AUD_ERR_HOSTUNREACH = 29,
        AUD_ERR_INPROGRESS = 30,
        AUD_ERR_ISCONN = 31,
        AUD_ERR_MFILE = 32,
        AUD_ERR_MSGSIZE = 33,
        AUD_ERR_NETDOWN = 34,
        AUD_ERR_NETRESET = 35,
        AUD_ERR_NETUNREACH = 36,
        AUD_ERR_NOBUFS = 37,
        AUD_ERR_NODATA = 38,
        AUD_ERR_NODEV = 39,
        AUD_ERR_NOPROTOOPT = 40,
        AUD_ERR_NORECOVERY = 41,
        AUD_ERR_NOTCONN = 42,
        AUD_ERR_NOTINITIALISED = 43,
        AUD_ERR_NOTSOCK = 44,
        AUD_ERR_PROTONOSUPPORT = 45,
        AUD_ERR_PROTOTYPE = 46,
        AUD_ERR_SHUTDOWN = 47,
        AUD_ERR_SOCKTNOSUPPORT = 48,
        AUD_ERR_TRYAGAIN = 49,
        AUD_ERR_NOTRUNNING = 50,
        AUD_ERR_BANDWIDTH_EXCEEDED = 51,
        AUD_ERR_NOT_READY = 52,
        AUD_ERR_DATATOOLONG = 53,
        /// <summary>
        /// AUD_NUM_ERRORS is 54, the count of codes 0 through 53 above it; the two codes after it
        /// take 55 and 56, so it is neither the highest value nor a bound on every code.
        /// </summary>
        AUD_NUM_ERRORS = 54,
        PRIRORA_ERR_CANCELLED = 55,
        PRIRORA_ERR_CANCELLED_TIMEDOUT = 56,
        /// <summary>
        /// Codes from 256 up form a separate range, and the jumps to 320 and 336 leave gaps, so the
        /// values are not contiguous and cannot index an array directly.
        /// </summary>
        AUD_DR_ERR_INVALID_HANDLE = 256,
        AUD_DR_ERR_NO_MORE_HANDLES = 257,
        AUD_DR_ERR_CAPABILITIES_CHANGED = 320,
        AUD_DR_ERR_OWN_CANONICAL_NAME = 336,
        AUD_DR_ERR_OTHER_CANONICAL_NAME = 337,
        AUD_DR_ERR_LABEL_EXISTS = 338,
        AUD_DR_ERR_LABEL_DOESNT_EXIST = 339,
    }
}
