/*
 * Holds named integer constants in the AudioEngine namespace. There is no state, method or runtime
 * behaviour, only compile-time values. Values ascend down the file in blocks that mostly start at
 * a multiple of 100, and most blocks skip the value one above their start. Names from 5010 on join
 * an earlier name with "AndgeneratorList". From 9114 on they join one with "Andfont", and the
 * first parts of both series mostly follow the order of the single names at the top. Every use of
 * a const is replaced by its literal when the reading code is compiled, so changing a value only
 * takes effect in code rebuilt afterwards.
 */
namespace AudioEngine
{
    /// <summary>
    /// Each const is implicitly static, so callers read these as VectorList.name and never need an
    /// instance. Because the class is internal, only code that can see this assembly's internals
    /// can reach them. The compiler allows two consts with the same value and this class checks
    /// nothing. Check a new entry against every existing value by hand if callers need them
    /// distinct. For example, two equal values used as case labels in one switch fail to compile.
    /// </summary>
    internal class VectorList
    {
        /// <summary>
        /// At 2 this is the smallest value in the class. Every value here fits in an int, and the
        /// largest, 9508, also fits in a short. Values up to 255 fit in a byte, but from 300 onward
        /// they do not, so narrowing them to byte would overflow.
        /// </summary>
        public const int handlerCount = 2;

        /// <summary>
        /// Value 3 is skipped between the first two entries. The opening run up to 103 is sparse
        /// (2, 4, 10, 12, 14-16, 20-24, 30-35, and so on), unlike the later blocks, which are
        /// mostly consecutive.
        /// </summary>
        public const int generatorList = 4;

        public const int propStoreLength = 10;

        public const int rootUri = 12;

        public const int lockList = 14;

        public const int namesHeader = 15;

        public const int captionPosition = 16;

        public const int timerMap = 20;

        public const int variablePosition = 21;

        public const int optionsCount = 22;

        public const int lineToken = 23;

        public const int variableList = 24;

        public const int previousPropStore = 30;

        public const int firstCancel = 31;

        public const int lastCaption = 32;

        public const int activePropStore = 33;

        public const int keywords = 34;

        public const int namesPosition = 35;

        public const int timerSet = 40;

        public const int outputToken = 43;

        public const int timerList = 44;

        public const int nameDisposed = 45;

        /// <summary>
        /// From 48 the run grows denser. It covers 50 through 55, then 60 through 80, and continues
        /// after 81 is skipped.
        /// </summary>
        public const int dataCount = 48;

        public const int cancelInitialized = 50;

        public const int messageCount = 51;

        public const int cancelLength = 52;

        public const int namesHandle = 53;

        public const int logInitialized = 54;

        public const int firstCategory = 55;

        public const int firstKeywords = 60;

        public const int uriSet = 61;

        public const int cancelHandle = 62;

        public const int lineList = 63;

        public const int container = 64;

        public const int nextMessage = 65;

        public const int previousManager = 66;

        public const int firstUrl = 67;

        public const int pathID = 68;

        public const int lineCount = 69;

        public const int userDataMap = 70;

        public const int variableLength = 71;

        public const int parentOptions = 72;

        public const int parentData = 73;

        public const int pathToken = 74;

        public const int urlMap = 75;

        public const int outputHeader = 76;

        public const int filterLength = 77;

        public const int containerCollection = 78;

        public const int nextFilter = 79;

        public const int userDataCache = 80;

        public const int previousValues = 82;

        public const int lockHandle = 83;

        public const int lastFont = 84;

        public const int previousFont = 85;

        public const int outputInitialized = 86;

        public const int sessionCache = 87;

        public const int propStore = 88;

        public const int parentFont = 89;

        public const int parentOutput = 90;

        public const int lastWrapper = 91;

        /// <summary>
        /// The values jump from 91 to 102 here. This short run holds only 102 and 103 before the
        /// next block starts at 200.
        /// </summary>
        public const int currentLog = 102;

        public const int handlerCache = 103;

        /// <summary>
        /// The 200 block holds 200, 202, 203, 210 and 212, so it skips 201 and several values after
        /// it.
        /// </summary>
        public const int lockEnabled = 200;

        public const int version = 202;

        public const int rootId = 203;

        public const int propStoreEnabled = 210;

        public const int syncObjectEnabled = 212;

        /// <summary>
        /// The 300 block holds 300, then 302 through 305, with 301 not assigned. The same start,
        /// skip-one pattern repeats in most later blocks.
        /// </summary>
        public const int captionInstance = 300;

        public const int childQuery = 302;

        public const int firstOutput = 303;

        public const int versionCollection = 304;

        public const int parentId = 305;

        /// <summary>
        /// The 400 block holds 400, then 402 through 405, and skips 401.
        /// </summary>
        public const int versionCount = 400;

        public const int optionsInitialized = 402;

        public const int firstUri = 403;

        public const int dataPosition = 404;

        public const int activeNode = 405;

        /// <summary>
        /// The 500 block holds 500, then 502 through 505, and skips 501.
        /// </summary>
        public const int managerCache = 500;

        public const int windowList = 502;

        public const int valuesInstance = 503;

        public const int userData = 504;

        public const int lockCache = 505;

        /// <summary>
        /// The 600 block holds 600, then 602 through 607, and skips 601.
        /// </summary>
        public const int optionsCollection = 600;

        public const int logHeader = 602;

        public const int outputList = 603;

        public const int previousCaption = 604;

        public const int filterPosition = 605;

        public const int currentGenerator = 606;

        public const int lockSet = 607;

        /// <summary>
        /// The 700 block holds 700, then 702 through 707, and skips 701. It then continues from 710
        /// to 743.
        /// </summary>
        public const int captionMap = 700;

        public const int queryPosition = 702;

        public const int urlInstance = 703;

        public const int currentId = 704;

        public const int handlerCollection = 705;

        public const int firstVariable = 706;

        public const int valuesHeader = 707;

        /// <summary>
        /// Values 708 and 709 are skipped between valuesHeader and this entry, so 710 starts the
        /// second run of the 700 block.
        /// </summary>
        public const int activeManager = 710;

        public const int childNames = 711;

        public const int filterList = 712;

        public const int nameHeader = 713;

        public const int urlPosition = 714;

        public const int messagePosition = 715;

        public const int syncObjectList = 716;

        public const int uriLength = 717;

        public const int lineCache = 718;

        public const int lockDisposed = 719;

        public const int outputMap = 720;

        public const int parentAddress = 721;

        public const int previousLog = 724;

        public const int previousVariable = 725;

        public const int parentUrl = 726;

        public const int queryCount = 727;

        public const int childCategory = 728;

        public const int variableToken = 729;

        public const int nextLine = 730;

        public const int nextHandler = 731;

        public const int reasonCount = 732;

        public const int uriID = 733;

        public const int keywordsPosition = 734;

        public const int queryLength = 735;

        public const int childNode = 736;

        public const int handlerAvailable = 737;

        public const int containerHandle = 738;

        public const int lastName = 739;

        public const int captionID = 740;

        public const int windowID = 741;

        public const int childUri = 742;

        public const int activeReason = 743;

        /// <summary>
        /// The 800 block holds 800, then 802 through 807, and skips 801. It then continues from 810
        /// to 839.
        /// </summary>
        public const int activeVersion = 800;

        public const int idPosition = 802;

        public const int uriToken = 803;

        public const int activeUserData = 804;

        public const int generatorCount = 805;

        public const int lastVersion = 806;

        public const int nextWrapper = 807;

        /// <summary>
        /// Values 808 and 809 are skipped here, so this entry begins the 810-839 run.
        /// </summary>
        public const int childVariable = 810;

        public const int previousOutput = 811;

        public const int activeNames = 812;

        public const int propStoreID = 813;

        public const int nextUrl = 814;

        public const int rootMessage = 815;

        public const int versionSet = 816;

        public const int colorCount = 817;

        public const int valuesAvailable = 818;

        public const int nextSyncObject = 819;

        public const int cancelPosition = 820;

        public const int sessionCollection = 821;

        public const int uriMap = 822;

        public const int logCount = 823;

        public const int cancelToken = 824;

        public const int rootNames = 825;

        public const int parentLock = 826;

        public const int parentGenerator = 827;

        public const int syncObjectHandle = 828;

        public const int urlCache = 829;

        public const int dataList = 830;

        public const int pathCount = 831;

        public const int uriDisposed = 832;

        public const int timerInitialized = 833;

        public const int syncObjectLength = 834;

        public const int lastKeywords = 835;

        public const int windowMap = 836;

        public const int nodeLength = 837;

        public const int userDataSet = 838;

        public const int namesSet = 839;

        /// <summary>
        /// The 900 block holds 900, then 902 through 907, and skips 901.
        /// </summary>
        public const int propStoreToken = 900;

        public const int previousName = 902;

        public const int firstManager = 903;

        public const int previousColor = 904;

        public const int versionHandle = 905;

        public const int currentPropStore = 906;

        public const int fontHeader = 907;

        /// <summary>
        /// The 1000 block holds 1000, then 1002 through 1005, and skips 1001.
        /// </summary>
        public const int uriPosition = 1000;

        public const int lastOptions = 1002;

        public const int optionsPosition = 1003;

        public const int rootSession = 1004;

        public const int categoryCollection = 1005;

        /// <summary>
        /// The 1100 block holds 1100, then 1102 through 1105. It resumes at 1108 and ends at 1115.
        /// </summary>
        public const int currentCategory = 1100;

        public const int reasonInitialized = 1102;

        public const int addressCollection = 1103;

        public const int outputHandle = 1104;

        public const int handlerEnabled = 1105;

        /// <summary>
        /// Values 1106 and 1107 are skipped just before this entry.
        /// </summary>
        public const int parentCancel = 1108;

        public const int userDataToken = 1109;

        public const int windowHeader = 1110;

        public const int parentQuery = 1111;

        public const int sessionInstance = 1112;

        public const int firstSyncObject = 1113;

        public const int logCache = 1114;

        public const int currentWindow = 1115;

        /// <summary>
        /// The 1200 block holds 1200, then 1202 through 1207 and finally 1209, so 1201 and 1208 are
        /// both skipped.
        /// </summary>
        public const int namesID = 1200;

        public const int rootVariable = 1202;

        public const int lineID = 1203;

        public const int lastCancel = 1204;

        public const int generatorLength = 1205;

        public const int rootFilter = 1206;

        public const int previousId = 1207;

        /// <summary>
        /// Value 1208 is skipped, so this is the only entry after the 1202-1207 run.
        /// </summary>
        public const int urlHeader = 1209;

        /// <summary>
        /// The 1300 block holds 1300, then 1302 through 1309, and skips 1301.
        /// </summary>
        public const int window = 1300;

        public const int firstLock = 1302;

        public const int wrapperHeader = 1303;

        public const int nodeCache = 1304;

        public const int keywordsLength = 1305;

        public const int versionPosition = 1306;

        public const int dataSet = 1307;

        public const int fontSet = 1308;

        public const int parentTimer = 1309;

        /// <summary>
        /// The 1400 block holds 1400, then a consecutive run from 1402 to 1429, and skips 1401.
        /// </summary>
        public const int propStoreInstance = 1400;

        public const int generatorPosition = 1402;

        public const int lockMap = 1403;

        public const int rootOutput = 1404;

        public const int childOptions = 1405;

        public const int previousOptions = 1406;

        public const int firstOptions = 1407;

        public const int nodeDisposed = 1408;

        public const int lineInitialized = 1409;

        public const int versionHeader = 1410;

        public const int fontDisposed = 1411;

        public const int windowEnabled = 1412;

        public const int lastTimer = 1413;

        public const int nameList = 1414;

        public const int messageToken = 1415;

        public const int parentManager = 1416;

        public const int idDisposed = 1417;

        public const int userDataEnabled = 1418;

        public const int previousContainer = 1419;

        public const int childFilter = 1420;

        public const int sessionAvailable = 1421;

        public const int logList = 1422;

        public const int queryInstance = 1423;

        public const int lastSyncObject = 1424;

        public const int childPropStore = 1425;

        public const int outputDisposed = 1426;

        public const int outputCache = 1427;

        public const int namesInstance = 1428;

        public const int previousTimer = 1429;

        /// <summary>
        /// The 1500 block holds 1500, then 1502 through 1519, and skips 1501.
        /// </summary>
        public const int captionDisposed = 1500;

        public const int previousUrl = 1502;

        public const int categoryInitialized = 1503;

        public const int previousLock = 1504;

        public const int valuesCount = 1505;

        public const int pathInstance = 1506;

        public const int nextOptions = 1507;

        public const int captionInitialized = 1508;

        public const int firstAddress = 1509;

        public const int childCancel = 1510;

        public const int optionsLength = 1511;

        public const int timerHeader = 1512;

        public const int parentNode = 1513;

        public const int parentWindow = 1514;

        public const int pathPosition = 1515;

        public const int addressPosition = 1516;

        public const int activeUrl = 1517;

        public const int rootData = 1518;

        public const int messageID = 1519;

        /// <summary>
        /// The 1600 block holds 1600, then 1602 through 1609, and skips 1601.
        /// </summary>
        public const int generatorCollection = 1600;

        public const int nodeAvailable = 1602;

        public const int currentTimer = 1603;

        public const int colorInitialized = 1604;

        public const int firstPath = 1605;

        public const int nextName = 1606;

        public const int rootWrapper = 1607;

        public const int rootCancel = 1608;

        public const int reasonList = 1609;

        /// <summary>
        /// The 1700 block holds 1700, then 1702 through 1735, and skips 1701.
        /// </summary>
        public const int addressHeader = 1700;

        public const int sessionPosition = 1702;

        public const int urlCollection = 1703;

        public const int nextWindow = 1704;

        public const int firstVersion = 1705;

        public const int namesCache = 1706;

        public const int nodePosition = 1707;

        public const int previousKeywords = 1708;

        public const int fontList = 1709;

        public const int categoryHandle = 1710;

        public const int firstTimer = 1711;

        public const int childValues = 1712;

        public const int reasonID = 1713;

        public const int idSet = 1714;

        public const int parentMessage = 1715;

        public const int parentFilter = 1716;

        public const int dataCollection = 1717;

        public const int optionsToken = 1718;

        public const int generatorHeader = 1719;

        public const int versionDisposed = 1720;

        public const int lockInitialized = 1721;

        public const int currentUri = 1722;

        public const int valuesMap = 1723;

        public const int previousAddress = 1724;

        public const int userDataPosition = 1725;

        public const int nodeInitialized = 1726;

        public const int userDataInitialized = 1727;

        public const int categoryDisposed = 1728;

        public const int propStoreSet = 1729;

        public const int urlAvailable = 1730;

        public const int parentValues = 1731;

        public const int generatorSet = 1732;

        public const int namesDisposed = 1733;

        public const int categoryID = 1734;

        public const int nodeMap = 1735;

        /// <summary>
        /// The 1800 block holds 1800, then 1802 through 1823, and skips 1801.
        /// </summary>
        public const int currentHandler = 1800;

        public const int currentPath = 1802;

        public const int activeKeywords = 1803;

        public const int optionsDisposed = 1804;

        public const int idAvailable = 1805;

        public const int colorList = 1806;

        public const int lastSession = 1807;

        public const int childSyncObject = 1808;

        public const int containerCount = 1809;

        public const int userDataCount = 1810;

        public const int lastLock = 1811;

        public const int syncObjectInstance = 1812;

        public const int currentQuery = 1813;

        public const int propStoreMap = 1814;

        public const int captionList = 1815;

        public const int cancelEnabled = 1816;

        public const int childData = 1817;

        public const int lastMessage = 1818;

        public const int childVersion = 1819;

        public const int parentVersion = 1820;

        public const int parentSession = 1821;

        public const int parentKeywords = 1822;

        public const int messageCollection = 1823;

        /// <summary>
        /// The 1900 block holds 1900, then 1902 through 1927, and skips 1901.
        /// </summary>
        public const int previousWrapper = 1900;

        public const int dataCache = 1902;

        public const int filterInitialized = 1903;

        public const int managerCollection = 1904;

        public const int nodeCollection = 1905;

        public const int parentCategory = 1906;

        public const int wrapperLength = 1907;

        public const int cancelSet = 1908;

        public const int lastPropStore = 1909;

        public const int nextId = 1910;

        public const int logHandle = 1911;

        public const int nextTimer = 1912;

        public const int childAddress = 1913;

        public const int colorCollection = 1914;

        public const int idLength = 1915;

        public const int uriInitialized = 1916;

        public const int lineHandle = 1917;

        public const int fontToken = 1918;

        public const int nextCaption = 1919;

        public const int rootPath = 1920;

        public const int nodeID = 1921;

        public const int currentValues = 1922;

        public const int queryCollection = 1923;

        public const int versionCache = 1924;

        public const int timerCollection = 1925;

        public const int messageCache = 1926;

        public const int filterMap = 1927;

        /// <summary>
        /// The 2000 block holds 2000, then 2002 through 2019, and skips 2001.
        /// </summary>
        public const int valuesPosition = 2000;

        public const int logPosition = 2002;

        public const int managerMap = 2003;

        public const int logInstance = 2004;

        public const int idMap = 2005;

        public const int nextUri = 2006;

        public const int windowInitialized = 2007;

        public const int nextPropStore = 2008;

        public const int wrapperAvailable = 2009;

        public const int addressCount = 2010;

        public const int lastCategory = 2011;

        public const int fontAvailable = 2012;

        public const int variableMap = 2013;

        public const int variableCollection = 2014;

        public const int propStoreDisposed = 2015;

        public const int rootKeywords = 2016;

        public const int containerID = 2017;

        public const int urlInitialized = 2018;

        public const int log = 2019;

        /// <summary>
        /// The 2100 block holds 2100, then 2102 through 2127, and skips 2101.
        /// </summary>
        public const int manager = 2100;

        public const int optionsHeader = 2102;

        public const int lineLength = 2103;

        public const int idID = 2104;

        public const int idHeader = 2105;

        public const int keywordsHandle = 2106;

        public const int filterSet = 2107;

        public const int handlerToken = 2108;

        public const int versionToken = 2109;

        public const int activeGenerator = 2110;

        public const int variableHandle = 2111;

        public const int optionsList = 2112;

        public const int activeFilter = 2113;

        public const int nodeInstance = 2114;

        public const int firstCaption = 2115;

        public const int keywordsCollection = 2116;

        public const int uriCount = 2117;

        public const int nameHandle = 2118;

        public const int handlerDisposed = 2119;

        public const int parentPath = 2120;

        public const int managerLength = 2121;

        public const int activeOptions = 2122;

        public const int managerHandle = 2123;

        public const int handlerPosition = 2124;

        public const int managerInstance = 2125;

        public const int currentName = 2126;

        public const int namesCollection = 2127;

        /// <summary>
        /// The 2200 block holds 2200, then 2202 through 2219, and skips 2201.
        /// </summary>
        public const int previousVersion = 2200;

        public const int childHandler = 2202;

        public const int variableEnabled = 2203;

        public const int currentCaption = 2204;

        public const int activeTimer = 2205;

        public const int namesInitialized = 2206;

        public const int cancelCache = 2207;

        public const int colorMap = 2208;

        public const int previousSession = 2209;

        public const int childLine = 2210;

        public const int activeSyncObject = 2211;

        public const int rootLog = 2212;

        public const int categoryHeader = 2213;

        public const int timerDisposed = 2214;

        public const int valuesToken = 2215;

        public const int keywordsToken = 2216;

        public const int keywordsDisposed = 2217;

        public const int firstFilter = 2218;

        public const int containerInitialized = 2219;

        /// <summary>
        /// The 2300 block holds 2300, then 2302 through 2315, and skips 2301.
        /// </summary>
        public const int childLog = 2300;

        public const int previousWindow = 2302;

        public const int containerToken = 2303;

        public const int pathInitialized = 2304;

        public const int rootGenerator = 2305;

        public const int activeFont = 2306;

        public const int windowToken = 2307;

        public const int wrapperCache = 2308;

        public const int windowCollection = 2309;

        public const int cancelList = 2310;

        public const int childReason = 2311;

        public const int parentColor = 2312;

        public const int previousNode = 2313;

        public const int rootManager = 2314;

        public const int nameInstance = 2315;

        /// <summary>
        /// The 2400 block holds 2400, then 2402 through 2419, and skips 2401.
        /// </summary>
        public const int captionToken = 2400;

        public const int valuesHandle = 2402;

        public const int userDataCollection = 2403;

        public const int pathList = 2404;

        public const int urlLength = 2405;

        public const int dataDisposed = 2406;

        public const int childPath = 2407;

        public const int queryCache = 2408;

        public const int reasonCollection = 2409;

        public const int lineEnabled = 2410;

        public const int addressCache = 2411;

        public const int nameToken = 2412;

        public const int versionAvailable = 2413;

        public const int outputAvailable = 2414;

        public const int rootSyncObject = 2415;

        public const int variable = 2416;

        public const int lastNode = 2417;

        public const int activeWindow = 2418;

        public const int captionCache = 2419;

        /// <summary>
        /// The 2500 block holds 2500, then 2502 through 2525, and skips 2501.
        /// </summary>
        public const int firstPropStore = 2500;

        public const int optionsCache = 2502;

        public const int rootLock = 2503;

        public const int addressMap = 2504;

        public const int idList = 2505;

        public const int wrapperInitialized = 2506;

        public const int rootTimer = 2507;

        public const int reasonSet = 2508;

        public const int dataAvailable = 2509;

        public const int managerInitialized = 2510;

        public const int addressToken = 2511;

        public const int firstNames = 2512;

        public const int syncObjectCount = 2513;

        public const int reasonHeader = 2514;

        public const int generatorInitialized = 2515;

        public const int wrapperList = 2516;

        public const int lineAvailable = 2517;

        public const int propStoreList = 2518;

        public const int lockHeader = 2519;

        public const int rootValues = 2520;

        public const int lineHeader = 2521;

        public const int cancelID = 2522;

        public const int generatorHandle = 2523;

        public const int nodeHandle = 2524;

        public const int outputSet = 2525;

        /// <summary>
        /// The 2600 block holds 2600, then 2602 through 2617, and skips 2601.
        /// </summary>
        public const int keywordsCount = 2600;

        public const int sessionHeader = 2602;

        public const int activePath = 2603;

        public const int captionCollection = 2604;

        public const int categoryAvailable = 2605;

        public const int filterCache = 2606;

        public const int namesLength = 2607;

        public const int namesList = 2608;

        public const int timerInstance = 2609;

        public const int previousHandler = 2610;

        public const int windowInstance = 2611;

        public const int colorDisposed = 2612;

        public const int addressEnabled = 2613;

        public const int currentSyncObject = 2614;

        public const int linePosition = 2615;

        public const int captionHeader = 2616;

        public const int windowCount = 2617;

        /// <summary>
        /// The 2700 block holds 2700, then 2702 through 2721, and skips 2701.
        /// </summary>
        public const int activeVariable = 2700;

        public const int lockCount = 2702;

        public const int lastLog = 2703;

        public const int namesCount = 2704;

        public const int keywordsInitialized = 2705;

        public const int reasonLength = 2706;

        public const int messageLength = 2707;

        public const int nextManager = 2708;

        public const int wrapperCount = 2709;

        public const int fontCount = 2710;

        public const int idEnabled = 2711;

        public const int logEnabled = 2712;

        public const int activeLog = 2713;

        public const int containerHeader = 2714;

        public const int parentSyncObject = 2715;

        public const int wrapperID = 2716;

        public const int idCollection = 2717;

        public const int firstWindow = 2718;

        public const int colorEnabled = 2719;

        public const int childGenerator = 2720;

        public const int previousNames = 2721;

        /// <summary>
        /// The 2800 block holds 2800, then 2802 through 2817, and skips 2801.
        /// </summary>
        public const int fontCollection = 2800;

        public const int versionInstance = 2802;

        public const int userDataLength = 2803;

        public const int versionLength = 2804;

        public const int timerAvailable = 2805;

        public const int filterCollection = 2806;

        public const int nextSession = 2807;

        public const int wrapperMap = 2808;

        public const int keywordsSet = 2809;

        public const int firstLog = 2810;

        public const int captionSet = 2811;

        public const int nextVariable = 2812;

        public const int fontHandle = 2813;

        public const int messageInstance = 2814;

        public const int rootCaption = 2815;

        public const int firstContainer = 2816;

        public const int nameSet = 2817;

        /// <summary>
        /// The 2900 block holds 2900, then 2902 through 2919, and skips 2901.
        /// </summary>
        public const int variableCache = 2900;

        public const int sessionLength = 2902;

        public const int rootHandler = 2903;

        public const int queryDisposed = 2904;

        public const int nameLength = 2905;

        public const int propStoreCollection = 2906;

        public const int firstNode = 2907;

        public const int uriHandle = 2908;

        public const int activeValues = 2909;

        public const int captionHandle = 2910;

        public const int firstWrapper = 2911;

        public const int categoryPosition = 2912;

        public const int lockPosition = 2913;

        public const int captionLength = 2914;

        public const int currentKeywords = 2915;

        public const int versionMap = 2916;

        public const int lastPath = 2917;

        public const int firstLine = 2918;

        public const int childOutput = 2919;

        /// <summary>
        /// The 3000 block holds 3000, then 3002 through 3025, and skips 3001.
        /// </summary>
        public const int addressInitialized = 3000;

        public const int currentColor = 3002;

        public const int pathMap = 3003;

        public const int activeName = 3004;

        public const int addressSet = 3005;

        public const int nextNode = 3006;

        public const int userDataHeader = 3007;

        public const int wrapperDisposed = 3008;

        public const int lastLine = 3009;

        public const int managerToken = 3010;

        public const int nextUserData = 3011;

        public const int lineDisposed = 3012;

        public const int syncObjectToken = 3013;

        public const int messageSet = 3014;

        public const int captionCount = 3015;

        public const int firstUserData = 3016;

        public const int line = 3017;

        public const int nextVersion = 3018;

        public const int managerEnabled = 3019;

        public const int parentNames = 3020;

        public const int nameCollection = 3021;

        public const int valuesSet = 3022;

        public const int nameCache = 3023;

        public const int addressList = 3024;

        public const int messageInitialized = 3025;

        /// <summary>
        /// The 3100 block holds 3100, then 3102 through 3119, and skips 3101.
        /// </summary>
        public const int cancel = 3100;

        public const int logLength = 3102;

        public const int logAvailable = 3103;

        public const int nodeEnabled = 3104;

        public const int containerList = 3105;

        public const int categoryCount = 3106;

        public const int activeLine = 3107;

        public const int uriCollection = 3108;

        public const int firstData = 3109;

        public const int parentLine = 3110;

        public const int containerDisposed = 3111;

        public const int versionID = 3112;

        public const int messageList = 3113;

        public const int categoryList = 3114;

        public const int nodeList = 3115;

        public const int previousUri = 3116;

        public const int logCollection = 3117;

        public const int syncObjectSet = 3118;

        public const int currentData = 3119;

        /// <summary>
        /// The 3200 block holds 3200, then 3202 through 3217, and skips 3201.
        /// </summary>
        public const int managerHeader = 3200;

        public const int pathCollection = 3202;

        public const int rootContainer = 3203;

        public const int lastReason = 3204;

        public const int timerEnabled = 3205;

        public const int variableInitialized = 3206;

        public const int messageHandle = 3207;

        public const int colorPosition = 3208;

        public const int activeQuery = 3209;

        public const int parentCaption = 3210;

        public const int idToken = 3211;

        public const int colorAvailable = 3212;

        public const int activeWrapper = 3213;

        public const int lineCollection = 3214;

        public const int uriAvailable = 3215;

        public const int firstName = 3216;

        public const int propStoreHandle = 3217;

        /// <summary>
        /// The 3300 block holds 3300, then 3302 through 3319, and skips 3301.
        /// </summary>
        public const int uriCache = 3300;

        public const int currentNode = 3302;

        public const int nextFont = 3303;

        public const int rootCategory = 3304;

        public const int firstFont = 3305;

        public const int uriEnabled = 3306;

        public const int syncObjectHeader = 3307;

        public const int handlerInstance = 3308;

        public const int managerDisposed = 3309;

        public const int queryAvailable = 3310;

        public const int parentUserData = 3311;

        public const int urlDisposed = 3312;

        public const int nextGenerator = 3313;

        public const int captionEnabled = 3314;

        public const int firstReason = 3315;

        public const int wrapperToken = 3316;

        public const int valuesDisposed = 3317;

        public const int timerPosition = 3318;

        public const int keywordsList = 3319;

        /// <summary>
        /// The 3400 block holds 3400, then 3402 through 3419, and skips 3401.
        /// </summary>
        public const int pathHeader = 3400;

        public const int values = 3402;

        public const int querySet = 3403;

        public const int rootColor = 3404;

        public const int rootVersion = 3405;

        public const int firstId = 3406;

        public const int logID = 3407;

        public const int sessionSet = 3408;

        public const int caption = 3409;

        public const int optionsSet = 3410;

        public const int uriHeader = 3411;

        public const int fontCache = 3412;

        public const int categoryEnabled = 3413;

        public const int idInstance = 3414;

        public const int previousData = 3415;

        public const int firstQuery = 3416;

        public const int pathCache = 3417;

        public const int versionList = 3418;

        public const int dataEnabled = 3419;

        /// <summary>
        /// The 3500 block holds 3500, then 3502 through 3523, and skips 3501.
        /// </summary>
        public const int currentUserData = 3500;

        public const int variableHeader = 3502;

        public const int firstValues = 3503;

        public const int color = 3504;

        public const int filterDisposed = 3505;

        public const int previousFilter = 3506;

        public const int managerSet = 3507;

        public const int containerMap = 3508;

        public const int rootLine = 3509;

        public const int urlList = 3510;

        public const int activeData = 3511;

        public const int sessionToken = 3512;

        public const int nextCancel = 3513;

        public const int lastColor = 3514;

        public const int currentNames = 3515;

        public const int propStoreCount = 3516;

        public const int parentVariable = 3517;

        public const int currentOptions = 3518;

        public const int reasonAvailable = 3519;

        public const int pathDisposed = 3520;

        public const int parentLog = 3521;

        public const int keywordsInstance = 3522;

        public const int colorLength = 3523;

        /// <summary>
        /// The 3600 block holds 3600, then 3602 through 3615, and skips 3601.
        /// </summary>
        public const int previousQuery = 3600;

        public const int managerPosition = 3602;

        public const int lineInstance = 3603;

        public const int currentOutput = 3604;

        public const int lastNames = 3605;

        public const int urlSet = 3606;

        public const int childTimer = 3607;

        public const int parentContainer = 3608;

        public const int userDataDisposed = 3609;

        public const int containerSet = 3610;

        public const int sessionInitialized = 3611;

        public const int nodeSet = 3612;

        public const int managerID = 3613;

        public const int logMap = 3614;

        public const int activeMessage = 3615;

        /// <summary>
        /// The 3700 block holds 3700, then 3702 through 3711, and skips 3701.
        /// </summary>
        public const int previousPath = 3700;

        public const int dataHandle = 3702;

        public const int parentPropStore = 3703;

        public const int variableAvailable = 3704;

        public const int lastId = 3705;

        public const int handlerSet = 3706;

        public const int keywordsMap = 3707;

        public const int handlerHeader = 3708;

        public const int dataInitialized = 3709;

        public const int currentSession = 3710;

        public const int syncObjectMap = 3711;

        /// <summary>
        /// The 3800 block holds 3800, then 3802 through 3823, and skips 3801.
        /// </summary>
        public const int cancelCollection = 3800;

        public const int activeAddress = 3802;

        public const int timerCount = 3803;

        public const int pathLength = 3804;

        public const int namesMap = 3805;

        public const int windowSet = 3806;

        public const int messageMap = 3807;

        public const int outputCollection = 3808;

        public const int childCaption = 3809;

        public const int managerCount = 3810;

        public const int activeCaption = 3811;

        public const int sessionCount = 3812;

        public const int lastValues = 3813;

        public const int firstHandler = 3814;

        public const int containerEnabled = 3815;

        public const int handlerList = 3816;

        public const int syncObjectPosition = 3817;

        public const int syncObject = 3818;

        public const int childColor = 3819;

        public const int cancelMap = 3820;

        public const int windowPosition = 3821;

        public const int reasonEnabled = 3822;

        public const int syncObjectInitialized = 3823;

        /// <summary>
        /// The 3900 block holds 3900, then 3902 through 3907. It resumes at 3910 and runs to 3937.
        /// </summary>
        public const int nameMap = 3900;

        public const int cancelCount = 3902;

        public const int filterHandle = 3903;

        public const int activeContainer = 3904;

        public const int firstGenerator = 3905;

        public const int filterInstance = 3906;

        public const int generatorAvailable = 3907;

        /// <summary>
        /// Values 3908 and 3909 are skipped just before this entry.
        /// </summary>
        public const int currentAddress = 3910;

        public const int syncObjectID = 3911;

        public const int nextAddress = 3912;

        public const int nextCategory = 3913;

        public const int nextPath = 3914;

        public const int handlerLength = 3915;

        public const int propStoreCache = 3916;

        public const int messageEnabled = 3917;

        public const int currentLine = 3918;

        public const int lastGenerator = 3919;

        public const int colorToken = 3920;

        public const int categoryMap = 3921;

        public const int urlToken = 3922;

        public const int filter = 3923;

        public const int sessionMap = 3924;

        public const int timerLength = 3925;

        public const int filterToken = 3926;

        public const int currentReason = 3927;

        public const int queryInitialized = 3928;

        public const int reasonToken = 3929;

        public const int lockInstance = 3930;

        public const int wrapperInstance = 3931;

        public const int dataHeader = 3932;

        public const int propStoreHeader = 3933;

        public const int nextReason = 3934;

        public const int nextOutput = 3935;

        public const int queryHandle = 3936;

        public const int captionAvailable = 3937;

        /// <summary>
        /// The 4000 block holds 4000, then 4002 through 4023, and skips 4001.
        /// </summary>
        public const int lastFilter = 4000;

        public const int containerPosition = 4002;

        public const int activeOutput = 4003;

        public const int rootPropStore = 4004;

        public const int childId = 4005;

        public const int lastOutput = 4006;

        public const int parentReason = 4007;

        public const int childUserData = 4008;

        public const int activeColor = 4009;

        public const int generator = 4010;

        public const int windowHandle = 4011;

        public const int colorID = 4012;

        public const int filterID = 4013;

        public const int timer = 4014;

        public const int nextNames = 4015;

        public const int timerToken = 4016;

        public const int category = 4017;

        public const int nodeCount = 4018;

        public const int addressInstance = 4019;

        public const int namesEnabled = 4020;

        public const int previousCategory = 4021;

        public const int parentUri = 4022;

        public const int lastVariable = 4023;

        /// <summary>
        /// The 4100 block holds 4100, then 4102 through 4123, and skips 4101.
        /// </summary>
        public const int nextLog = 4100;

        public const int wrapperSet = 4102;

        public const int namesToken = 4103;

        public const int valuesCache = 4104;

        public const int parentWrapper = 4105;

        public const int reasonInstance = 4106;

        public const int nextColor = 4107;

        public const int timerCache = 4108;

        public const int firstMessage = 4109;

        public const int nextContainer = 4110;

        public const int generatorMap = 4111;

        public const int activeCategory = 4112;

        public const int rootUserData = 4113;

        public const int valuesLength = 4114;

        public const int userDataHandle = 4115;

        public const int generatorEnabled = 4116;

        public const int lastUrl = 4117;

        public const int filterAvailable = 4118;

        public const int userDataAvailable = 4119;

        public const int variableSet = 4120;

        public const int outputEnabled = 4121;

        public const int queryHeader = 4122;

        public const int lockCollection = 4123;

        /// <summary>
        /// The 4200 block holds 4200, then 4202 through 4223, and skips 4201.
        /// </summary>
        public const int messageAvailable = 4200;

        public const int activeUri = 4202;

        public const int childWrapper = 4203;

        public const int reasonCache = 4204;

        public const int parentHandler = 4205;

        public const int categoryCache = 4206;

        public const int optionsInstance = 4207;

        public const int previousReason = 4208;

        public const int idHandle = 4209;

        public const int propStoreInitialized = 4210;

        public const int nextData = 4211;

        public const int addressAvailable = 4212;

        public const int previousSyncObject = 4213;

        public const int valuesList = 4214;

        public const int variableCount = 4215;

        public const int nodeHeader = 4216;

        public const int nextLock = 4217;

        public const int dataLength = 4218;

        public const int valuesID = 4219;

        public const int syncObjectDisposed = 4220;

        public const int dataMap = 4221;

        public const int urlEnabled = 4222;

        public const int uri = 4223;

        /// <summary>
        /// The 4300 block holds 4300, then 4302 through 4309, and skips 4301.
        /// </summary>
        public const int rootWindow = 4300;

        public const int activeSession = 4302;

        public const int rootAddress = 4303;

        public const int keywordsCache = 4304;

        public const int nameEnabled = 4305;

        public const int lastManager = 4306;

        public const int lastContainer = 4307;

        public const int sessionDisposed = 4308;

        public const int firstColor = 4309;

        /// <summary>
        /// The 4400 block holds 4400, then 4402 through 4433, and skips 4401.
        /// </summary>
        public const int queryMap = 4400;

        public const int parentName = 4402;

        public const int previousLine = 4403;

        public const int previousCancel = 4404;

        public const int colorInstance = 4405;

        public const int reasonMap = 4406;

        public const int uriInstance = 4407;

        public const int logToken = 4408;

        public const int windowLength = 4409;

        public const int outputPosition = 4410;

        public const int reasonPosition = 4411;

        public const int cancelInstance = 4412;

        public const int urlHandle = 4413;

        public const int lastWindow = 4414;

        public const int containerLength = 4415;

        public const int idInitialized = 4416;

        public const int currentUrl = 4417;

        public const int queryID = 4418;

        public const int filterEnabled = 4419;

        public const int currentCancel = 4420;

        public const int addressDisposed = 4421;

        public const int keywordsHeader = 4422;

        public const int containerCache = 4423;

        public const int nodeToken = 4424;

        public const int activeHandler = 4425;

        public const int currentLock = 4426;

        public const int handlerHandle = 4427;

        public const int rootQuery = 4428;

        public const int keywordsEnabled = 4429;

        public const int session = 4430;

        public const int valuesEnabled = 4431;

        public const int handlerID = 4432;

        public const int pathAvailable = 4433;

        /// <summary>
        /// The 4500 block holds 4500, then 4502 through 4537, and skips 4501.
        /// </summary>
        public const int lineMap = 4500;

        public const int generatorToken = 4502;

        /// <summary>
        /// The @ prefix lets the C# keyword lock serve as an identifier. Callers must also write
        /// VectorList.@lock, and the @ is not part of the name's text. The composite
        /// lockAndgeneratorList further down needs no escape because it is not a keyword.
        /// </summary>
        public const int @lock = 4503;

        public const int childContainer = 4504;

        public const int currentManager = 4505;

        public const int activeCancel = 4506;

        public const int childKeywords = 4507;

        public const int optionsHandle = 4508;

        public const int urlID = 4509;

        public const int propStorePosition = 4510;

        public const int uriList = 4511;

        public const int nameCount = 4512;

        public const int syncObjectCache = 4513;

        public const int rootUrl = 4514;

        public const int fontInitialized = 4515;

        public const int windowAvailable = 4516;

        public const int containerInstance = 4517;

        public const int valuesCollection = 4518;

        public const int userDataInstance = 4519;

        public const int lineSet = 4520;

        public const int variableInstance = 4521;

        public const int managerAvailable = 4522;

        public const int nameInitialized = 4523;

        public const int keywordsID = 4524;

        public const int activeLock = 4525;

        public const int dataID = 4526;

        public const int addressID = 4527;

        public const int nameAvailable = 4528;

        public const int outputCount = 4529;

        public const int sessionHandle = 4530;

        public const int lockToken = 4531;

        public const int reasonDisposed = 4532;

        public const int currentVariable = 4533;

        public const int wrapperCollection = 4534;

        public const int colorCache = 4535;

        public const int wrapperEnabled = 4536;

        public const int handlerMap = 4537;

        /// <summary>
        /// The 4600 block holds 4600, then 4602 through 4629, and skips 4601.
        /// </summary>
        public const int currentContainer = 4600;

        public const int valuesInitialized = 4602;

        public const int namesAvailable = 4603;

        public const int namePosition = 4604;

        public const int containerAvailable = 4605;

        public const int previousGenerator = 4606;

        public const int lockLength = 4607;

        public const int windowCache = 4608;

        public const int sessionList = 4609;

        public const int lastData = 4610;

        public const int nameID = 4611;

        public const int filterHeader = 4612;

        public const int queryList = 4613;

        public const int categorySet = 4614;

        public const int fontInstance = 4615;

        public const int childManager = 4616;

        public const int previousUserData = 4617;

        public const int generatorDisposed = 4618;

        public const int activeId = 4619;

        public const int childFont = 4620;

        public const int lastHandler = 4621;

        public const int reasonHandle = 4622;

        public const int cancelDisposed = 4623;

        public const int categoryInstance = 4624;

        public const int addressHandle = 4625;

        public const int childUrl = 4626;

        public const int currentFilter = 4627;

        public const int optionsAvailable = 4628;

        public const int queryToken = 4629;

        /// <summary>
        /// The 4700 block holds 4700, then 4702 through 4720 and finally 4722, so 4701 and 4721 are
        /// skipped.
        /// </summary>
        public const int previousMessage = 4700;

        public const int fontEnabled = 4702;

        public const int queryEnabled = 4703;

        public const int managerList = 4704;

        public const int lastUserData = 4705;

        public const int variableDisposed = 4706;

        public const int userDataList = 4707;

        public const int optionsID = 4708;

        public const int idCache = 4709;

        public const int handlerInitialized = 4710;

        public const int versionEnabled = 4711;

        public const int urlCount = 4712;

        public const int outputInstance = 4713;

        public const int childMessage = 4714;

        public const int url = 4715;

        public const int propStoreAvailable = 4716;

        public const int pathSet = 4717;

        public const int versionInitialized = 4718;

        public const int generatorInstance = 4719;

        public const int colorHeader = 4720;

        /// <summary>
        /// Value 4721 is skipped just before this entry.
        /// </summary>
        public const int sessionID = 4722;

        /// <summary>
        /// The 4800 block holds 4800, then 4802 through 4820 and finally 4822, so 4801 and 4821 are
        /// skipped.
        /// </summary>
        public const int syncObjectCollection = 4800;

        public const int childLock = 4802;

        public const int userDataID = 4803;

        public const int idCount = 4804;

        public const int pathEnabled = 4805;

        public const int outputLength = 4806;

        public const int optionsEnabled = 4807;

        public const int childWindow = 4808;

        public const int logSet = 4809;

        public const int outputID = 4810;

        public const int syncObjectAvailable = 4811;

        public const int wrapperHandle = 4812;

        public const int colorHandle = 4813;

        public const int addressLength = 4814;

        public const int lastQuery = 4815;

        public const int fontID = 4816;

        public const int currentMessage = 4817;

        public const int generatorCache = 4818;

        public const int cancelAvailable = 4819;

        public const int variableID = 4820;

        /// <summary>
        /// Value 4821 is skipped just before this entry.
        /// </summary>
        public const int currentWrapper = 4822;

        /// <summary>
        /// The 4900 block holds 4900, then 4902 through 4925, and skips 4901.
        /// </summary>
        public const int messageDisposed = 4900;

        public const int cancelHeader = 4902;

        public const int rootOptions = 4903;

        public const int childSession = 4904;

        public const int nextQuery = 4905;

        public const int nextKeywords = 4906;

        public const int rootReason = 4907;

        public const int wrapperPosition = 4908;

        public const int rootFont = 4909;

        public const int logDisposed = 4910;

        public const int categoryLength = 4911;

        public const int sessionEnabled = 4912;

        public const int fontMap = 4913;

        public const int lockID = 4914;

        public const int lockAvailable = 4915;

        public const int timerID = 4916;

        public const int windowDisposed = 4917;

        public const int fontPosition = 4918;

        public const int generatorID = 4919;

        public const int colorSet = 4920;

        public const int categoryToken = 4921;

        public const int dataInstance = 4922;

        public const int firstSession = 4923;

        public const int dataToken = 4924;

        public const int lastUri = 4925;

        /// <summary>
        /// The 5000 block mixes two naming styles. The single names take 5000 and 5002 through
        /// 5009, and 5001 is skipped. The combined names continue the block from 5010.
        /// </summary>
        public const int pathHandle = 5000;

        public const int rootNode = 5002;

        public const int keywordsAvailable = 5003;

        public const int optionsMap = 5004;

        public const int filterCount = 5005;

        public const int timerHandle = 5006;

        public const int nextValues = 5007;

        public const int fontLength = 5008;

        /// <summary>
        /// As the last single name, lastAddress is also the first part of the final
        /// AndgeneratorList entry at 9113.
        /// </summary>
        public const int lastAddress = 5009;

        /// <summary>
        /// The AndgeneratorList series starts here and runs to 9113. Its first parts begin
        /// handlerCount, generatorList, font, propStoreLength, rootUri, which follows the single
        /// names at the top with font placed third. Each combined value is its own number and
        /// cannot be derived from the two values its name joins. For example, handlerCount is 2 and
        /// generatorList is 4, but this entry is 5010.
        /// </summary>
        public const int handlerCountAndgeneratorList = 5010;

        public const int generatorListAndgeneratorList = 5011;

        public const int fontAndgeneratorList = 5012;

        public const int propStoreLengthAndgeneratorList = 5013;

        public const int rootUriAndgeneratorList = 5014;

        public const int lockListAndgeneratorList = 5015;

        public const int namesHeaderAndgeneratorList = 5016;

        public const int captionPositionAndgeneratorList = 5017;

        public const int timerMapAndgeneratorList = 5018;

        public const int variablePositionAndgeneratorList = 5019;

        public const int optionsCountAndgeneratorList = 5020;

        public const int lineTokenAndgeneratorList = 5021;

        public const int variableListAndgeneratorList = 5022;

        public const int previousPropStoreAndgeneratorList = 5023;

        /// <summary>
        /// The 5100 block holds 5100, then 5102 through 5123, and skips 5101.
        /// </summary>
        public const int firstCancelAndgeneratorList = 5100;

        public const int lastCaptionAndgeneratorList = 5102;

        public const int activePropStoreAndgeneratorList = 5103;

        public const int keywordsAndgeneratorList = 5104;

        public const int namesPositionAndgeneratorList = 5105;

        public const int timerSetAndgeneratorList = 5106;

        public const int outputTokenAndgeneratorList = 5107;

        public const int timerListAndgeneratorList = 5108;

        public const int nameDisposedAndgeneratorList = 5109;

        public const int dataCountAndgeneratorList = 5110;

        public const int cancelInitializedAndgeneratorList = 5111;

        public const int messageCountAndgeneratorList = 5112;

        public const int cancelLengthAndgeneratorList = 5113;

        public const int namesHandleAndgeneratorList = 5114;

        public const int logInitializedAndgeneratorList = 5115;

        public const int firstCategoryAndgeneratorList = 5116;

        public const int firstKeywordsAndgeneratorList = 5117;

        public const int uriSetAndgeneratorList = 5118;

        public const int cancelHandleAndgeneratorList = 5119;

        public const int lineListAndgeneratorList = 5120;

        public const int containerAndgeneratorList = 5121;

        public const int nextMessageAndgeneratorList = 5122;

        public const int previousManagerAndgeneratorList = 5123;

        /// <summary>
        /// The 5200 block holds 5200, then 5202 through 5227, and skips 5201.
        /// </summary>
        public const int firstUrlAndgeneratorList = 5200;

        public const int pathIDAndgeneratorList = 5202;

        public const int lineCountAndgeneratorList = 5203;

        public const int userDataMapAndgeneratorList = 5204;

        public const int variableLengthAndgeneratorList = 5205;

        public const int parentOptionsAndgeneratorList = 5206;

        public const int parentDataAndgeneratorList = 5207;

        public const int pathTokenAndgeneratorList = 5208;

        public const int urlMapAndgeneratorList = 5209;

        public const int outputHeaderAndgeneratorList = 5210;

        public const int filterLengthAndgeneratorList = 5211;

        public const int containerCollectionAndgeneratorList = 5212;

        public const int nextFilterAndgeneratorList = 5213;

        public const int userDataCacheAndgeneratorList = 5214;

        public const int previousValuesAndgeneratorList = 5215;

        public const int lockHandleAndgeneratorList = 5216;

        public const int lastFontAndgeneratorList = 5217;

        public const int previousFontAndgeneratorList = 5218;

        public const int outputInitializedAndgeneratorList = 5219;

        public const int sessionCacheAndgeneratorList = 5220;

        public const int propStoreAndgeneratorList = 5221;

        public const int parentFontAndgeneratorList = 5222;

        public const int parentOutputAndgeneratorList = 5223;

        public const int lastWrapperAndgeneratorList = 5224;

        public const int currentLogAndgeneratorList = 5225;

        public const int handlerCacheAndgeneratorList = 5226;

        public const int lockEnabledAndgeneratorList = 5227;

        /// <summary>
        /// The 5300 block holds 5300, then 5302 through 5327, and skips 5301.
        /// </summary>
        public const int versionAndgeneratorList = 5300;

        public const int rootIdAndgeneratorList = 5302;

        public const int propStoreEnabledAndgeneratorList = 5303;

        public const int syncObjectEnabledAndgeneratorList = 5304;

        public const int captionInstanceAndgeneratorList = 5305;

        public const int childQueryAndgeneratorList = 5306;

        public const int firstOutputAndgeneratorList = 5307;

        public const int versionCollectionAndgeneratorList = 5308;

        public const int parentIdAndgeneratorList = 5309;

        public const int versionCountAndgeneratorList = 5310;

        public const int optionsInitializedAndgeneratorList = 5311;

        public const int firstUriAndgeneratorList = 5312;

        public const int dataPositionAndgeneratorList = 5313;

        public const int activeNodeAndgeneratorList = 5314;

        public const int managerCacheAndgeneratorList = 5315;

        public const int windowListAndgeneratorList = 5316;

        public const int valuesInstanceAndgeneratorList = 5317;

        public const int userDataAndgeneratorList = 5318;

        public const int lockCacheAndgeneratorList = 5319;

        public const int optionsCollectionAndgeneratorList = 5320;

        public const int childNameAndgeneratorList = 5321;

        public const int logHeaderAndgeneratorList = 5322;

        public const int outputListAndgeneratorList = 5323;

        public const int previousCaptionAndgeneratorList = 5324;

        public const int filterPositionAndgeneratorList = 5325;

        public const int currentGeneratorAndgeneratorList = 5326;

        public const int lockSetAndgeneratorList = 5327;

        /// <summary>
        /// The 5400 block holds 5400, then 5402 through 5425, and skips 5401.
        /// </summary>
        public const int captionMapAndgeneratorList = 5400;

        public const int queryPositionAndgeneratorList = 5402;

        public const int urlInstanceAndgeneratorList = 5403;

        public const int currentIdAndgeneratorList = 5404;

        public const int handlerCollectionAndgeneratorList = 5405;

        public const int firstVariableAndgeneratorList = 5406;

        public const int valuesHeaderAndgeneratorList = 5407;

        public const int activeManagerAndgeneratorList = 5408;

        public const int childNamesAndgeneratorList = 5409;

        public const int filterListAndgeneratorList = 5410;

        public const int nameHeaderAndgeneratorList = 5411;

        public const int urlPositionAndgeneratorList = 5412;

        public const int messagePositionAndgeneratorList = 5413;

        public const int syncObjectListAndgeneratorList = 5414;

        public const int uriLengthAndgeneratorList = 5415;

        public const int lineCacheAndgeneratorList = 5416;

        public const int lockDisposedAndgeneratorList = 5417;

        public const int outputMapAndgeneratorList = 5418;

        public const int parentAddressAndgeneratorList = 5419;

        public const int previousLogAndgeneratorList = 5420;

        public const int previousVariableAndgeneratorList = 5421;

        public const int parentUrlAndgeneratorList = 5422;

        public const int queryCountAndgeneratorList = 5423;

        public const int childCategoryAndgeneratorList = 5424;

        public const int variableTokenAndgeneratorList = 5425;

        /// <summary>
        /// The 5500 block holds 5500, then 5502 through 5525, and skips 5501.
        /// </summary>
        public const int nextLineAndgeneratorList = 5500;

        public const int nextHandlerAndgeneratorList = 5502;

        public const int reasonCountAndgeneratorList = 5503;

        public const int uriIDAndgeneratorList = 5504;

        public const int keywordsPositionAndgeneratorList = 5505;

        public const int queryLengthAndgeneratorList = 5506;

        public const int childNodeAndgeneratorList = 5507;

        public const int handlerAvailableAndgeneratorList = 5508;

        public const int containerHandleAndgeneratorList = 5509;

        public const int lastNameAndgeneratorList = 5510;

        public const int captionIDAndgeneratorList = 5511;

        public const int windowIDAndgeneratorList = 5512;

        public const int childUriAndgeneratorList = 5513;

        public const int activeReasonAndgeneratorList = 5514;

        public const int activeVersionAndgeneratorList = 5515;

        public const int idPositionAndgeneratorList = 5516;

        public const int uriTokenAndgeneratorList = 5517;

        public const int activeUserDataAndgeneratorList = 5518;

        public const int generatorCountAndgeneratorList = 5519;

        public const int lastVersionAndgeneratorList = 5520;

        public const int nextWrapperAndgeneratorList = 5521;

        public const int childVariableAndgeneratorList = 5522;

        public const int previousOutputAndgeneratorList = 5523;

        public const int activeNamesAndgeneratorList = 5524;

        public const int propStoreIDAndgeneratorList = 5525;

        /// <summary>
        /// The 5600 block holds 5600, then 5602 through 5623, and skips 5601.
        /// </summary>
        public const int queryAndgeneratorList = 5600;

        public const int nextUrlAndgeneratorList = 5602;

        public const int rootMessageAndgeneratorList = 5603;

        public const int versionSetAndgeneratorList = 5604;

        public const int colorCountAndgeneratorList = 5605;

        public const int valuesAvailableAndgeneratorList = 5606;

        public const int nextSyncObjectAndgeneratorList = 5607;

        public const int cancelPositionAndgeneratorList = 5608;

        public const int sessionCollectionAndgeneratorList = 5609;

        public const int uriMapAndgeneratorList = 5610;

        public const int logCountAndgeneratorList = 5611;

        public const int cancelTokenAndgeneratorList = 5612;

        public const int rootNamesAndgeneratorList = 5613;

        public const int parentLockAndgeneratorList = 5614;

        public const int parentGeneratorAndgeneratorList = 5615;

        public const int wrapperAndgeneratorList = 5616;

        public const int syncObjectHandleAndgeneratorList = 5617;

        public const int urlCacheAndgeneratorList = 5618;

        public const int dataListAndgeneratorList = 5619;

        public const int pathCountAndgeneratorList = 5620;

        public const int uriDisposedAndgeneratorList = 5621;

        public const int timerInitializedAndgeneratorList = 5622;

        public const int syncObjectLengthAndgeneratorList = 5623;

        /// <summary>
        /// The 5700 block holds 5700, then 5702 through 5707. It resumes at 5710 and runs to 5737.
        /// </summary>
        public const int lastKeywordsAndgeneratorList = 5700;

        public const int windowMapAndgeneratorList = 5702;

        public const int nodeLengthAndgeneratorList = 5703;

        public const int userDataSetAndgeneratorList = 5704;

        public const int namesSetAndgeneratorList = 5705;

        public const int propStoreTokenAndgeneratorList = 5706;

        public const int previousNameAndgeneratorList = 5707;

        /// <summary>
        /// Values 5708 and 5709 are skipped just before this entry.
        /// </summary>
        public const int firstManagerAndgeneratorList = 5710;

        public const int previousColorAndgeneratorList = 5711;

        public const int versionHandleAndgeneratorList = 5712;

        public const int currentPropStoreAndgeneratorList = 5713;

        public const int fontHeaderAndgeneratorList = 5714;

        public const int uriPositionAndgeneratorList = 5715;

        public const int lastOptionsAndgeneratorList = 5716;

        public const int idAndgeneratorList = 5717;

        public const int optionsAndgeneratorList = 5718;

        public const int optionsPositionAndgeneratorList = 5719;

        public const int rootSessionAndgeneratorList = 5720;

        public const int categoryCollectionAndgeneratorList = 5721;

        public const int currentCategoryAndgeneratorList = 5722;

        public const int reasonInitializedAndgeneratorList = 5723;

        public const int addressCollectionAndgeneratorList = 5724;

        public const int outputHandleAndgeneratorList = 5725;

        public const int handlerEnabledAndgeneratorList = 5726;

        public const int parentCancelAndgeneratorList = 5727;

        public const int userDataTokenAndgeneratorList = 5728;

        public const int windowHeaderAndgeneratorList = 5729;

        public const int parentQueryAndgeneratorList = 5730;

        public const int sessionInstanceAndgeneratorList = 5731;

        public const int firstSyncObjectAndgeneratorList = 5732;

        public const int logCacheAndgeneratorList = 5733;

        public const int currentWindowAndgeneratorList = 5734;

        public const int namesIDAndgeneratorList = 5735;

        public const int rootVariableAndgeneratorList = 5736;

        public const int lineIDAndgeneratorList = 5737;

        /// <summary>
        /// The 5800 block holds 5800, then 5802 through 5807. It resumes at 5810 and runs to 5837.
        /// </summary>
        public const int lastCancelAndgeneratorList = 5800;

        public const int generatorLengthAndgeneratorList = 5802;

        public const int rootFilterAndgeneratorList = 5803;

        public const int previousIdAndgeneratorList = 5804;

        public const int urlHeaderAndgeneratorList = 5805;

        public const int windowAndgeneratorList = 5806;

        public const int firstLockAndgeneratorList = 5807;

        /// <summary>
        /// Values 5808 and 5809 are skipped just before this entry.
        /// </summary>
        public const int wrapperHeaderAndgeneratorList = 5810;

        public const int nodeCacheAndgeneratorList = 5811;

        public const int keywordsLengthAndgeneratorList = 5812;

        public const int versionPositionAndgeneratorList = 5813;

        public const int dataSetAndgeneratorList = 5814;

        public const int fontSetAndgeneratorList = 5815;

        public const int parentTimerAndgeneratorList = 5816;

        public const int propStoreInstanceAndgeneratorList = 5817;

        public const int generatorPositionAndgeneratorList = 5818;

        public const int lockMapAndgeneratorList = 5819;

        public const int rootOutputAndgeneratorList = 5820;

        public const int childOptionsAndgeneratorList = 5821;

        public const int previousOptionsAndgeneratorList = 5822;

        public const int firstOptionsAndgeneratorList = 5823;

        public const int nodeDisposedAndgeneratorList = 5824;

        public const int lineInitializedAndgeneratorList = 5825;

        public const int versionHeaderAndgeneratorList = 5826;

        public const int fontDisposedAndgeneratorList = 5827;

        public const int windowEnabledAndgeneratorList = 5828;

        public const int lastTimerAndgeneratorList = 5829;

        public const int nameListAndgeneratorList = 5830;

        public const int messageTokenAndgeneratorList = 5831;

        public const int parentManagerAndgeneratorList = 5832;

        public const int idDisposedAndgeneratorList = 5833;

        public const int userDataEnabledAndgeneratorList = 5834;

        public const int previousContainerAndgeneratorList = 5835;

        public const int childFilterAndgeneratorList = 5836;

        public const int sessionAvailableAndgeneratorList = 5837;

        /// <summary>
        /// The 5900 block holds 5900, then 5902 through 5907. It resumes at 5910 and runs to 5937.
        /// </summary>
        public const int logListAndgeneratorList = 5900;

        public const int queryInstanceAndgeneratorList = 5902;

        public const int lastSyncObjectAndgeneratorList = 5903;

        public const int childPropStoreAndgeneratorList = 5904;

        public const int outputDisposedAndgeneratorList = 5905;

        public const int outputCacheAndgeneratorList = 5906;

        public const int namesInstanceAndgeneratorList = 5907;

        /// <summary>
        /// Values 5908 and 5909 are skipped just before this entry.
        /// </summary>
        public const int previousTimerAndgeneratorList = 5910;

        public const int captionDisposedAndgeneratorList = 5911;

        public const int previousUrlAndgeneratorList = 5912;

        public const int categoryInitializedAndgeneratorList = 5913;

        public const int previousLockAndgeneratorList = 5914;

        public const int valuesCountAndgeneratorList = 5915;

        public const int pathInstanceAndgeneratorList = 5916;

        public const int nextOptionsAndgeneratorList = 5917;

        public const int captionInitializedAndgeneratorList = 5918;

        public const int firstAddressAndgeneratorList = 5919;

        public const int childCancelAndgeneratorList = 5920;

        public const int optionsLengthAndgeneratorList = 5921;

        public const int timerHeaderAndgeneratorList = 5922;

        public const int parentNodeAndgeneratorList = 5923;

        public const int parentWindowAndgeneratorList = 5924;

        public const int rootNameAndgeneratorList = 5925;

        public const int pathPositionAndgeneratorList = 5926;

        public const int addressPositionAndgeneratorList = 5927;

        public const int activeUrlAndgeneratorList = 5928;

        public const int rootDataAndgeneratorList = 5929;

        public const int messageIDAndgeneratorList = 5930;

        public const int generatorCollectionAndgeneratorList = 5931;

        public const int nodeAvailableAndgeneratorList = 5932;

        public const int currentTimerAndgeneratorList = 5933;

        public const int colorInitializedAndgeneratorList = 5934;

        public const int firstPathAndgeneratorList = 5935;

        public const int nextNameAndgeneratorList = 5936;

        public const int rootWrapperAndgeneratorList = 5937;

        /// <summary>
        /// The 6000 block holds 6000, then 6002 through 6007. It resumes at 6010 and runs to 6037.
        /// </summary>
        public const int rootCancelAndgeneratorList = 6000;

        public const int reasonListAndgeneratorList = 6002;

        public const int addressHeaderAndgeneratorList = 6003;

        public const int nameAndgeneratorList = 6004;

        public const int sessionPositionAndgeneratorList = 6005;

        public const int urlCollectionAndgeneratorList = 6006;

        public const int nextWindowAndgeneratorList = 6007;

        /// <summary>
        /// Values 6008 and 6009 are skipped just before this entry.
        /// </summary>
        public const int firstVersionAndgeneratorList = 6010;

        public const int namesCacheAndgeneratorList = 6011;

        public const int nodePositionAndgeneratorList = 6012;

        public const int previousKeywordsAndgeneratorList = 6013;

        public const int fontListAndgeneratorList = 6014;

        public const int categoryHandleAndgeneratorList = 6015;

        public const int firstTimerAndgeneratorList = 6016;

        public const int childValuesAndgeneratorList = 6017;

        public const int reasonIDAndgeneratorList = 6018;

        public const int idSetAndgeneratorList = 6019;

        public const int parentMessageAndgeneratorList = 6020;

        public const int parentFilterAndgeneratorList = 6021;

        public const int dataCollectionAndgeneratorList = 6022;

        public const int optionsTokenAndgeneratorList = 6023;

        public const int generatorHeaderAndgeneratorList = 6024;

        public const int versionDisposedAndgeneratorList = 6025;

        public const int lockInitializedAndgeneratorList = 6026;

        public const int currentUriAndgeneratorList = 6027;

        public const int valuesMapAndgeneratorList = 6028;

        public const int previousAddressAndgeneratorList = 6029;

        public const int userDataPositionAndgeneratorList = 6030;

        public const int nodeInitializedAndgeneratorList = 6031;

        public const int userDataInitializedAndgeneratorList = 6032;

        public const int categoryDisposedAndgeneratorList = 6033;

        public const int propStoreSetAndgeneratorList = 6034;

        public const int urlAvailableAndgeneratorList = 6035;

        public const int parentValuesAndgeneratorList = 6036;

        public const int generatorSetAndgeneratorList = 6037;

        /// <summary>
        /// The 6100 block holds 6100, then 6102 through 6107. It resumes at 6110 and runs to 6137.
        /// </summary>
        public const int namesDisposedAndgeneratorList = 6100;

        public const int categoryIDAndgeneratorList = 6102;

        public const int nodeMapAndgeneratorList = 6103;

        public const int currentHandlerAndgeneratorList = 6104;

        public const int currentPathAndgeneratorList = 6105;

        public const int activeKeywordsAndgeneratorList = 6106;

        public const int optionsDisposedAndgeneratorList = 6107;

        /// <summary>
        /// Values 6108 and 6109 are skipped just before this entry.
        /// </summary>
        public const int idAvailableAndgeneratorList = 6110;

        public const int colorListAndgeneratorList = 6111;

        public const int lastSessionAndgeneratorList = 6112;

        public const int childSyncObjectAndgeneratorList = 6113;

        public const int containerCountAndgeneratorList = 6114;

        public const int userDataCountAndgeneratorList = 6115;

        public const int lastLockAndgeneratorList = 6116;

        public const int syncObjectInstanceAndgeneratorList = 6117;

        public const int currentQueryAndgeneratorList = 6118;

        public const int propStoreMapAndgeneratorList = 6119;

        public const int captionListAndgeneratorList = 6120;

        public const int cancelEnabledAndgeneratorList = 6121;

        public const int childDataAndgeneratorList = 6122;

        public const int lastMessageAndgeneratorList = 6123;

        public const int childVersionAndgeneratorList = 6124;

        public const int parentVersionAndgeneratorList = 6125;

        public const int parentSessionAndgeneratorList = 6126;

        public const int parentKeywordsAndgeneratorList = 6127;

        public const int messageCollectionAndgeneratorList = 6128;

        public const int previousWrapperAndgeneratorList = 6129;

        public const int dataCacheAndgeneratorList = 6130;

        public const int filterInitializedAndgeneratorList = 6131;

        public const int managerCollectionAndgeneratorList = 6132;

        public const int dataAndgeneratorList = 6133;

        public const int nodeCollectionAndgeneratorList = 6134;

        public const int parentCategoryAndgeneratorList = 6135;

        public const int wrapperLengthAndgeneratorList = 6136;

        public const int cancelSetAndgeneratorList = 6137;

        /// <summary>
        /// The 6200 block holds 6200, then 6202 through 6209, and skips 6201.
        /// </summary>
        public const int lastPropStoreAndgeneratorList = 6200;

        public const int nextIdAndgeneratorList = 6202;

        public const int logHandleAndgeneratorList = 6203;

        public const int nextTimerAndgeneratorList = 6204;

        public const int childAddressAndgeneratorList = 6205;

        public const int colorCollectionAndgeneratorList = 6206;

        public const int idLengthAndgeneratorList = 6207;

        public const int uriInitializedAndgeneratorList = 6208;

        public const int lineHandleAndgeneratorList = 6209;

        /// <summary>
        /// The 6300 block holds 6300, then 6302 through 6309, and skips 6301.
        /// </summary>
        public const int fontTokenAndgeneratorList = 6300;

        public const int nextCaptionAndgeneratorList = 6302;

        public const int rootPathAndgeneratorList = 6303;

        public const int nodeIDAndgeneratorList = 6304;

        public const int currentValuesAndgeneratorList = 6305;

        public const int queryCollectionAndgeneratorList = 6306;

        public const int versionCacheAndgeneratorList = 6307;

        public const int timerCollectionAndgeneratorList = 6308;

        public const int messageCacheAndgeneratorList = 6309;

        /// <summary>
        /// The 6400 block holds 6400, then 6402 through 6409, and skips 6401.
        /// </summary>
        public const int filterMapAndgeneratorList = 6400;

        public const int valuesPositionAndgeneratorList = 6402;

        public const int logPositionAndgeneratorList = 6403;

        public const int managerMapAndgeneratorList = 6404;

        public const int logInstanceAndgeneratorList = 6405;

        public const int idMapAndgeneratorList = 6406;

        public const int nextUriAndgeneratorList = 6407;

        public const int windowInitializedAndgeneratorList = 6408;

        public const int nextPropStoreAndgeneratorList = 6409;

        /// <summary>
        /// The 6500 block holds 6500, then 6502 through 6509, and skips 6501.
        /// </summary>
        public const int wrapperAvailableAndgeneratorList = 6500;

        public const int addressCountAndgeneratorList = 6502;

        public const int pathAndgeneratorList = 6503;

        public const int lastCategoryAndgeneratorList = 6504;

        public const int fontAvailableAndgeneratorList = 6505;

        public const int variableMapAndgeneratorList = 6506;

        public const int variableCollectionAndgeneratorList = 6507;

        public const int propStoreDisposedAndgeneratorList = 6508;

        public const int rootKeywordsAndgeneratorList = 6509;

        /// <summary>
        /// The 6600 block holds 6600, then 6602 through 6619, and skips 6601.
        /// </summary>
        public const int containerIDAndgeneratorList = 6600;

        public const int urlInitializedAndgeneratorList = 6602;

        public const int logAndgeneratorList = 6603;

        public const int managerAndgeneratorList = 6604;

        public const int optionsHeaderAndgeneratorList = 6605;

        public const int lineLengthAndgeneratorList = 6606;

        public const int idIDAndgeneratorList = 6607;

        public const int idHeaderAndgeneratorList = 6608;

        public const int keywordsHandleAndgeneratorList = 6609;

        public const int filterSetAndgeneratorList = 6610;

        public const int handlerTokenAndgeneratorList = 6611;

        public const int versionTokenAndgeneratorList = 6612;

        public const int activeGeneratorAndgeneratorList = 6613;

        public const int variableHandleAndgeneratorList = 6614;

        public const int optionsListAndgeneratorList = 6615;

        public const int activeFilterAndgeneratorList = 6616;

        public const int nodeInstanceAndgeneratorList = 6617;

        public const int firstCaptionAndgeneratorList = 6618;

        public const int keywordsCollectionAndgeneratorList = 6619;

        /// <summary>
        /// The 6700 block holds 6700, then 6702 through 6717, and skips 6701.
        /// </summary>
        public const int uriCountAndgeneratorList = 6700;

        public const int nameHandleAndgeneratorList = 6702;

        public const int handlerDisposedAndgeneratorList = 6703;

        public const int parentPathAndgeneratorList = 6704;

        public const int managerLengthAndgeneratorList = 6705;

        public const int activeOptionsAndgeneratorList = 6706;

        public const int managerHandleAndgeneratorList = 6707;

        public const int handlerPositionAndgeneratorList = 6708;

        public const int managerInstanceAndgeneratorList = 6709;

        public const int currentNameAndgeneratorList = 6710;

        public const int namesCollectionAndgeneratorList = 6711;

        public const int previousVersionAndgeneratorList = 6712;

        public const int childHandlerAndgeneratorList = 6713;

        public const int variableEnabledAndgeneratorList = 6714;

        public const int currentCaptionAndgeneratorList = 6715;

        public const int activeTimerAndgeneratorList = 6716;

        public const int namesInitializedAndgeneratorList = 6717;

        /// <summary>
        /// The 6800 block holds 6800, then 6802 through 6837, and skips 6801.
        /// </summary>
        public const int cancelCacheAndgeneratorList = 6800;

        public const int colorMapAndgeneratorList = 6802;

        public const int previousSessionAndgeneratorList = 6803;

        public const int childLineAndgeneratorList = 6804;

        public const int activeSyncObjectAndgeneratorList = 6805;

        public const int rootLogAndgeneratorList = 6806;

        public const int categoryHeaderAndgeneratorList = 6807;

        public const int timerDisposedAndgeneratorList = 6808;

        public const int valuesTokenAndgeneratorList = 6809;

        public const int keywordsTokenAndgeneratorList = 6810;

        public const int keywordsDisposedAndgeneratorList = 6811;

        public const int firstFilterAndgeneratorList = 6812;

        public const int containerInitializedAndgeneratorList = 6813;

        public const int childLogAndgeneratorList = 6814;

        public const int previousWindowAndgeneratorList = 6815;

        public const int containerTokenAndgeneratorList = 6816;

        public const int pathInitializedAndgeneratorList = 6817;

        public const int rootGeneratorAndgeneratorList = 6818;

        public const int activeFontAndgeneratorList = 6819;

        public const int windowTokenAndgeneratorList = 6820;

        public const int wrapperCacheAndgeneratorList = 6821;

        public const int windowCollectionAndgeneratorList = 6822;

        public const int cancelListAndgeneratorList = 6823;

        public const int childReasonAndgeneratorList = 6824;

        public const int parentColorAndgeneratorList = 6825;

        public const int previousNodeAndgeneratorList = 6826;

        public const int rootManagerAndgeneratorList = 6827;

        public const int nameInstanceAndgeneratorList = 6828;

        public const int captionTokenAndgeneratorList = 6829;

        public const int valuesHandleAndgeneratorList = 6830;

        public const int userDataCollectionAndgeneratorList = 6831;

        public const int pathListAndgeneratorList = 6832;

        public const int urlLengthAndgeneratorList = 6833;

        public const int dataDisposedAndgeneratorList = 6834;

        public const int childPathAndgeneratorList = 6835;

        public const int queryCacheAndgeneratorList = 6836;

        public const int reasonCollectionAndgeneratorList = 6837;

        /// <summary>
        /// The 6900 block holds 6900, then 6902 through 6929, and skips 6901.
        /// </summary>
        public const int lineEnabledAndgeneratorList = 6900;

        public const int addressCacheAndgeneratorList = 6902;

        public const int nameTokenAndgeneratorList = 6903;

        public const int versionAvailableAndgeneratorList = 6904;

        public const int outputAvailableAndgeneratorList = 6905;

        public const int rootSyncObjectAndgeneratorList = 6906;

        public const int variableAndgeneratorList = 6907;

        public const int lastNodeAndgeneratorList = 6908;

        public const int activeWindowAndgeneratorList = 6909;

        public const int captionCacheAndgeneratorList = 6910;

        public const int firstPropStoreAndgeneratorList = 6911;

        public const int optionsCacheAndgeneratorList = 6912;

        public const int rootLockAndgeneratorList = 6913;

        public const int addressMapAndgeneratorList = 6914;

        public const int idListAndgeneratorList = 6915;

        public const int wrapperInitializedAndgeneratorList = 6916;

        public const int rootTimerAndgeneratorList = 6917;

        public const int reasonSetAndgeneratorList = 6918;

        public const int dataAvailableAndgeneratorList = 6919;

        public const int managerInitializedAndgeneratorList = 6920;

        public const int addressTokenAndgeneratorList = 6921;

        public const int namesAndgeneratorList = 6922;

        public const int firstNamesAndgeneratorList = 6923;

        public const int nodeAndgeneratorList = 6924;

        public const int syncObjectCountAndgeneratorList = 6925;

        public const int reasonHeaderAndgeneratorList = 6926;

        public const int generatorInitializedAndgeneratorList = 6927;

        public const int wrapperListAndgeneratorList = 6928;

        public const int lineAvailableAndgeneratorList = 6929;

        /// <summary>
        /// The 7000 block holds 7000, then one unbroken run from 7002 to 7097, the longest in the
        /// class. Value 7001 is skipped, and the run stays below 7100.
        /// </summary>
        public const int propStoreListAndgeneratorList = 7000;

        public const int lockHeaderAndgeneratorList = 7002;

        public const int rootValuesAndgeneratorList = 7003;

        public const int lineHeaderAndgeneratorList = 7004;

        public const int cancelIDAndgeneratorList = 7005;

        public const int generatorHandleAndgeneratorList = 7006;

        public const int nodeHandleAndgeneratorList = 7007;

        public const int outputSetAndgeneratorList = 7008;

        public const int keywordsCountAndgeneratorList = 7009;

        public const int sessionHeaderAndgeneratorList = 7010;

        public const int activePathAndgeneratorList = 7011;

        public const int captionCollectionAndgeneratorList = 7012;

        public const int categoryAvailableAndgeneratorList = 7013;

        public const int filterCacheAndgeneratorList = 7014;

        public const int namesLengthAndgeneratorList = 7015;

        public const int namesListAndgeneratorList = 7016;

        public const int timerInstanceAndgeneratorList = 7017;

        public const int previousHandlerAndgeneratorList = 7018;

        public const int windowInstanceAndgeneratorList = 7019;

        public const int colorDisposedAndgeneratorList = 7020;

        public const int addressEnabledAndgeneratorList = 7021;

        public const int currentSyncObjectAndgeneratorList = 7022;

        public const int linePositionAndgeneratorList = 7023;

        public const int captionHeaderAndgeneratorList = 7024;

        public const int windowCountAndgeneratorList = 7025;

        public const int activeVariableAndgeneratorList = 7026;

        public const int lockCountAndgeneratorList = 7027;

        public const int lastLogAndgeneratorList = 7028;

        public const int namesCountAndgeneratorList = 7029;

        public const int keywordsInitializedAndgeneratorList = 7030;

        public const int reasonLengthAndgeneratorList = 7031;

        public const int messageLengthAndgeneratorList = 7032;

        public const int nextManagerAndgeneratorList = 7033;

        public const int wrapperCountAndgeneratorList = 7034;

        public const int fontCountAndgeneratorList = 7035;

        public const int idEnabledAndgeneratorList = 7036;

        public const int logEnabledAndgeneratorList = 7037;

        public const int activeLogAndgeneratorList = 7038;

        public const int containerHeaderAndgeneratorList = 7039;

        public const int parentSyncObjectAndgeneratorList = 7040;

        public const int wrapperIDAndgeneratorList = 7041;

        public const int idCollectionAndgeneratorList = 7042;

        public const int firstWindowAndgeneratorList = 7043;

        public const int colorEnabledAndgeneratorList = 7044;

        public const int childGeneratorAndgeneratorList = 7045;

        public const int previousNamesAndgeneratorList = 7046;

        public const int fontCollectionAndgeneratorList = 7047;

        public const int versionInstanceAndgeneratorList = 7048;

        public const int userDataLengthAndgeneratorList = 7049;

        public const int versionLengthAndgeneratorList = 7050;

        public const int timerAvailableAndgeneratorList = 7051;

        public const int filterCollectionAndgeneratorList = 7052;

        public const int nextSessionAndgeneratorList = 7053;

        public const int wrapperMapAndgeneratorList = 7054;

        public const int keywordsSetAndgeneratorList = 7055;

        public const int firstLogAndgeneratorList = 7056;

        public const int captionSetAndgeneratorList = 7057;

        public const int nextVariableAndgeneratorList = 7058;

        public const int fontHandleAndgeneratorList = 7059;

        public const int messageInstanceAndgeneratorList = 7060;

        public const int rootCaptionAndgeneratorList = 7061;

        public const int firstContainerAndgeneratorList = 7062;

        public const int nameSetAndgeneratorList = 7063;

        public const int variableCacheAndgeneratorList = 7064;

        public const int sessionLengthAndgeneratorList = 7065;

        public const int rootHandlerAndgeneratorList = 7066;

        public const int addressAndgeneratorList = 7067;

        public const int queryDisposedAndgeneratorList = 7068;

        public const int nameLengthAndgeneratorList = 7069;

        public const int propStoreCollectionAndgeneratorList = 7070;

        public const int firstNodeAndgeneratorList = 7071;

        public const int uriHandleAndgeneratorList = 7072;

        public const int activeValuesAndgeneratorList = 7073;

        public const int captionHandleAndgeneratorList = 7074;

        public const int firstWrapperAndgeneratorList = 7075;

        public const int categoryPositionAndgeneratorList = 7076;

        public const int lockPositionAndgeneratorList = 7077;

        public const int captionLengthAndgeneratorList = 7078;

        public const int currentKeywordsAndgeneratorList = 7079;

        public const int versionMapAndgeneratorList = 7080;

        public const int lastPathAndgeneratorList = 7081;

        public const int firstLineAndgeneratorList = 7082;

        public const int childOutputAndgeneratorList = 7083;

        public const int addressInitializedAndgeneratorList = 7084;

        public const int currentColorAndgeneratorList = 7085;

        public const int pathMapAndgeneratorList = 7086;

        public const int activeNameAndgeneratorList = 7087;

        public const int addressSetAndgeneratorList = 7088;

        public const int nextNodeAndgeneratorList = 7089;

        public const int userDataHeaderAndgeneratorList = 7090;

        public const int wrapperDisposedAndgeneratorList = 7091;

        public const int lastLineAndgeneratorList = 7092;

        public const int managerTokenAndgeneratorList = 7093;

        public const int nextUserDataAndgeneratorList = 7094;

        public const int lineDisposedAndgeneratorList = 7095;

        public const int syncObjectTokenAndgeneratorList = 7096;

        public const int messageSetAndgeneratorList = 7097;

        /// <summary>
        /// The 7100 block holds 7100, then 7102 through 7197, and skips 7101.
        /// </summary>
        public const int captionCountAndgeneratorList = 7100;

        public const int firstUserDataAndgeneratorList = 7102;

        public const int lineAndgeneratorList = 7103;

        public const int nextVersionAndgeneratorList = 7104;

        public const int managerEnabledAndgeneratorList = 7105;

        public const int parentNamesAndgeneratorList = 7106;

        public const int nameCollectionAndgeneratorList = 7107;

        public const int valuesSetAndgeneratorList = 7108;

        public const int nameCacheAndgeneratorList = 7109;

        public const int addressListAndgeneratorList = 7110;

        public const int messageInitializedAndgeneratorList = 7111;

        public const int cancelAndgeneratorList = 7112;

        public const int logLengthAndgeneratorList = 7113;

        public const int logAvailableAndgeneratorList = 7114;

        public const int nodeEnabledAndgeneratorList = 7115;

        public const int containerListAndgeneratorList = 7116;

        public const int categoryCountAndgeneratorList = 7117;

        public const int activeLineAndgeneratorList = 7118;

        public const int uriCollectionAndgeneratorList = 7119;

        public const int firstDataAndgeneratorList = 7120;

        public const int parentLineAndgeneratorList = 7121;

        public const int containerDisposedAndgeneratorList = 7122;

        public const int versionIDAndgeneratorList = 7123;

        public const int messageListAndgeneratorList = 7124;

        public const int categoryListAndgeneratorList = 7125;

        public const int nodeListAndgeneratorList = 7126;

        public const int previousUriAndgeneratorList = 7127;

        public const int logCollectionAndgeneratorList = 7128;

        public const int syncObjectSetAndgeneratorList = 7129;

        public const int currentDataAndgeneratorList = 7130;

        public const int managerHeaderAndgeneratorList = 7131;

        public const int pathCollectionAndgeneratorList = 7132;

        public const int rootContainerAndgeneratorList = 7133;

        public const int lastReasonAndgeneratorList = 7134;

        public const int timerEnabledAndgeneratorList = 7135;

        public const int variableInitializedAndgeneratorList = 7136;

        public const int messageHandleAndgeneratorList = 7137;

        public const int colorPositionAndgeneratorList = 7138;

        public const int activeQueryAndgeneratorList = 7139;

        public const int parentCaptionAndgeneratorList = 7140;

        public const int handlerAndgeneratorList = 7141;

        public const int idTokenAndgeneratorList = 7142;

        public const int colorAvailableAndgeneratorList = 7143;

        public const int activeWrapperAndgeneratorList = 7144;

        public const int lineCollectionAndgeneratorList = 7145;

        public const int uriAvailableAndgeneratorList = 7146;

        public const int firstNameAndgeneratorList = 7147;

        public const int propStoreHandleAndgeneratorList = 7148;

        public const int uriCacheAndgeneratorList = 7149;

        public const int currentNodeAndgeneratorList = 7150;

        public const int nextFontAndgeneratorList = 7151;

        public const int rootCategoryAndgeneratorList = 7152;

        public const int firstFontAndgeneratorList = 7153;

        public const int uriEnabledAndgeneratorList = 7154;

        public const int syncObjectHeaderAndgeneratorList = 7155;

        public const int handlerInstanceAndgeneratorList = 7156;

        public const int messageAndgeneratorList = 7157;

        public const int managerDisposedAndgeneratorList = 7158;

        public const int queryAvailableAndgeneratorList = 7159;

        public const int parentUserDataAndgeneratorList = 7160;

        public const int urlDisposedAndgeneratorList = 7161;

        public const int nextGeneratorAndgeneratorList = 7162;

        public const int captionEnabledAndgeneratorList = 7163;

        public const int firstReasonAndgeneratorList = 7164;

        public const int wrapperTokenAndgeneratorList = 7165;

        public const int valuesDisposedAndgeneratorList = 7166;

        public const int timerPositionAndgeneratorList = 7167;

        public const int keywordsListAndgeneratorList = 7168;

        public const int pathHeaderAndgeneratorList = 7169;

        public const int valuesAndgeneratorList = 7170;

        public const int querySetAndgeneratorList = 7171;

        public const int rootColorAndgeneratorList = 7172;

        public const int rootVersionAndgeneratorList = 7173;

        public const int firstIdAndgeneratorList = 7174;

        public const int logIDAndgeneratorList = 7175;

        public const int sessionSetAndgeneratorList = 7176;

        public const int captionAndgeneratorList = 7177;

        public const int optionsSetAndgeneratorList = 7178;

        public const int uriHeaderAndgeneratorList = 7179;

        public const int fontCacheAndgeneratorList = 7180;

        public const int categoryEnabledAndgeneratorList = 7181;

        public const int idInstanceAndgeneratorList = 7182;

        public const int previousDataAndgeneratorList = 7183;

        public const int firstQueryAndgeneratorList = 7184;

        public const int pathCacheAndgeneratorList = 7185;

        public const int versionListAndgeneratorList = 7186;

        public const int dataEnabledAndgeneratorList = 7187;

        public const int currentUserDataAndgeneratorList = 7188;

        public const int variableHeaderAndgeneratorList = 7189;

        public const int firstValuesAndgeneratorList = 7190;

        public const int colorAndgeneratorList = 7191;

        public const int filterDisposedAndgeneratorList = 7192;

        public const int previousFilterAndgeneratorList = 7193;

        public const int managerSetAndgeneratorList = 7194;

        public const int containerMapAndgeneratorList = 7195;

        public const int rootLineAndgeneratorList = 7196;

        public const int urlListAndgeneratorList = 7197;

        /// <summary>
        /// The 7200 block holds only 7200 and 7202 through 7205.
        /// </summary>
        public const int activeDataAndgeneratorList = 7200;

        public const int sessionTokenAndgeneratorList = 7202;

        public const int nextCancelAndgeneratorList = 7203;

        public const int lastColorAndgeneratorList = 7204;

        public const int currentNamesAndgeneratorList = 7205;

        /// <summary>
        /// The 7300 block breaks the skip-one pattern. It holds every value from 7300 through 7319.
        /// </summary>
        public const int propStoreCountAndgeneratorList = 7300;

        /// <summary>
        /// Unlike most blocks, 7301 is assigned here, directly after the block start.
        /// </summary>
        public const int parentVariableAndgeneratorList = 7301;

        public const int currentOptionsAndgeneratorList = 7302;

        public const int reasonAvailableAndgeneratorList = 7303;

        public const int pathDisposedAndgeneratorList = 7304;

        public const int parentLogAndgeneratorList = 7305;

        public const int keywordsInstanceAndgeneratorList = 7306;

        public const int colorLengthAndgeneratorList = 7307;

        public const int previousQueryAndgeneratorList = 7308;

        public const int managerPositionAndgeneratorList = 7309;

        public const int lineInstanceAndgeneratorList = 7310;

        public const int currentOutputAndgeneratorList = 7311;

        public const int lastNamesAndgeneratorList = 7312;

        public const int urlSetAndgeneratorList = 7313;

        public const int childTimerAndgeneratorList = 7314;

        public const int parentContainerAndgeneratorList = 7315;

        public const int userDataDisposedAndgeneratorList = 7316;

        public const int containerSetAndgeneratorList = 7317;

        public const int sessionInitializedAndgeneratorList = 7318;

        public const int nodeSetAndgeneratorList = 7319;

        /// <summary>
        /// This is the only entry in the 7400 range.
        /// </summary>
        public const int managerIDAndgeneratorList = 7400;

        /// <summary>
        /// The 7500 block holds 7500, then 7502 through 7519, and skips 7501.
        /// </summary>
        public const int logMapAndgeneratorList = 7500;

        public const int activeMessageAndgeneratorList = 7502;

        public const int previousPathAndgeneratorList = 7503;

        public const int dataHandleAndgeneratorList = 7504;

        public const int parentPropStoreAndgeneratorList = 7505;

        public const int variableAvailableAndgeneratorList = 7506;

        public const int lastIdAndgeneratorList = 7507;

        public const int handlerSetAndgeneratorList = 7508;

        public const int keywordsMapAndgeneratorList = 7509;

        public const int handlerHeaderAndgeneratorList = 7510;

        public const int dataInitializedAndgeneratorList = 7511;

        public const int currentSessionAndgeneratorList = 7512;

        public const int syncObjectMapAndgeneratorList = 7513;

        public const int cancelCollectionAndgeneratorList = 7514;

        public const int activeAddressAndgeneratorList = 7515;

        public const int timerCountAndgeneratorList = 7516;

        public const int pathLengthAndgeneratorList = 7517;

        public const int namesMapAndgeneratorList = 7518;

        public const int windowSetAndgeneratorList = 7519;

        /// <summary>
        /// The 7600 block holds 7600 and 7602 through 7615, then gaps at 7616-7617, 7646-7647,
        /// 7670-7671 and 7676-7681. It ends at 7691.
        /// </summary>
        public const int messageMapAndgeneratorList = 7600;

        public const int outputCollectionAndgeneratorList = 7602;

        public const int childCaptionAndgeneratorList = 7603;

        public const int managerCountAndgeneratorList = 7604;

        public const int activeCaptionAndgeneratorList = 7605;

        public const int sessionCountAndgeneratorList = 7606;

        public const int lastValuesAndgeneratorList = 7607;

        public const int firstHandlerAndgeneratorList = 7608;

        public const int containerEnabledAndgeneratorList = 7609;

        public const int handlerListAndgeneratorList = 7610;

        public const int syncObjectPositionAndgeneratorList = 7611;

        public const int syncObjectAndgeneratorList = 7612;

        public const int childColorAndgeneratorList = 7613;

        public const int cancelMapAndgeneratorList = 7614;

        public const int windowPositionAndgeneratorList = 7615;

        /// <summary>
        /// Values 7616 and 7617 are skipped just before this entry.
        /// </summary>
        public const int reasonEnabledAndgeneratorList = 7618;

        public const int syncObjectInitializedAndgeneratorList = 7619;

        public const int nameMapAndgeneratorList = 7620;

        public const int cancelCountAndgeneratorList = 7621;

        public const int filterHandleAndgeneratorList = 7622;

        public const int activeContainerAndgeneratorList = 7623;

        public const int firstGeneratorAndgeneratorList = 7624;

        public const int filterInstanceAndgeneratorList = 7625;

        public const int generatorAvailableAndgeneratorList = 7626;

        public const int currentAddressAndgeneratorList = 7627;

        public const int syncObjectIDAndgeneratorList = 7628;

        public const int nextAddressAndgeneratorList = 7629;

        public const int nextCategoryAndgeneratorList = 7630;

        public const int nextPathAndgeneratorList = 7631;

        public const int handlerLengthAndgeneratorList = 7632;

        public const int propStoreCacheAndgeneratorList = 7633;

        public const int messageEnabledAndgeneratorList = 7634;

        public const int currentLineAndgeneratorList = 7635;

        public const int lastGeneratorAndgeneratorList = 7636;

        public const int colorTokenAndgeneratorList = 7637;

        public const int categoryMapAndgeneratorList = 7638;

        public const int urlTokenAndgeneratorList = 7639;

        public const int filterAndgeneratorList = 7640;

        public const int sessionMapAndgeneratorList = 7641;

        public const int timerLengthAndgeneratorList = 7642;

        public const int filterTokenAndgeneratorList = 7643;

        public const int currentReasonAndgeneratorList = 7644;

        public const int queryInitializedAndgeneratorList = 7645;

        /// <summary>
        /// Values 7646 and 7647 are skipped just before this entry.
        /// </summary>
        public const int reasonTokenAndgeneratorList = 7648;

        public const int lockInstanceAndgeneratorList = 7649;

        public const int wrapperInstanceAndgeneratorList = 7650;

        public const int dataHeaderAndgeneratorList = 7651;

        public const int propStoreHeaderAndgeneratorList = 7652;

        public const int nextReasonAndgeneratorList = 7653;

        public const int nextOutputAndgeneratorList = 7654;

        public const int queryHandleAndgeneratorList = 7655;

        public const int captionAvailableAndgeneratorList = 7656;

        public const int lastFilterAndgeneratorList = 7657;

        public const int containerPositionAndgeneratorList = 7658;

        public const int activeOutputAndgeneratorList = 7659;

        public const int rootPropStoreAndgeneratorList = 7660;

        public const int childIdAndgeneratorList = 7661;

        public const int lastOutputAndgeneratorList = 7662;

        public const int parentReasonAndgeneratorList = 7663;

        public const int childUserDataAndgeneratorList = 7664;

        public const int activeColorAndgeneratorList = 7665;

        public const int generatorAndgeneratorList = 7666;

        public const int windowHandleAndgeneratorList = 7667;

        public const int colorIDAndgeneratorList = 7668;

        public const int filterIDAndgeneratorList = 7669;

        /// <summary>
        /// Values 7670 and 7671 are skipped just before this entry.
        /// </summary>
        public const int timerAndgeneratorList = 7672;

        public const int nextNamesAndgeneratorList = 7673;

        public const int currentFontAndgeneratorList = 7674;

        public const int timerTokenAndgeneratorList = 7675;

        /// <summary>
        /// Values 7676 through 7681 are skipped just before this entry, the widest gap inside a
        /// block in this series.
        /// </summary>
        public const int categoryAndgeneratorList = 7682;

        public const int nodeCountAndgeneratorList = 7683;

        public const int addressInstanceAndgeneratorList = 7684;

        public const int namesEnabledAndgeneratorList = 7685;

        public const int previousCategoryAndgeneratorList = 7686;

        public const int parentUriAndgeneratorList = 7687;

        public const int lastVariableAndgeneratorList = 7688;

        public const int nextLogAndgeneratorList = 7689;

        public const int wrapperSetAndgeneratorList = 7690;

        public const int namesTokenAndgeneratorList = 7691;

        /// <summary>
        /// The 7700 block holds 7700, then 7702 through 7719, and skips 7701.
        /// </summary>
        public const int valuesCacheAndgeneratorList = 7700;

        public const int parentWrapperAndgeneratorList = 7702;

        public const int reasonInstanceAndgeneratorList = 7703;

        public const int nextColorAndgeneratorList = 7704;

        public const int timerCacheAndgeneratorList = 7705;

        public const int firstMessageAndgeneratorList = 7706;

        public const int nextContainerAndgeneratorList = 7707;

        public const int generatorMapAndgeneratorList = 7708;

        public const int activeCategoryAndgeneratorList = 7709;

        public const int rootUserDataAndgeneratorList = 7710;

        public const int valuesLengthAndgeneratorList = 7711;

        public const int userDataHandleAndgeneratorList = 7712;

        public const int generatorEnabledAndgeneratorList = 7713;

        public const int lastUrlAndgeneratorList = 7714;

        public const int filterAvailableAndgeneratorList = 7715;

        public const int userDataAvailableAndgeneratorList = 7716;

        public const int variableSetAndgeneratorList = 7717;

        public const int outputEnabledAndgeneratorList = 7718;

        public const int queryHeaderAndgeneratorList = 7719;

        /// <summary>
        /// The 7800 block holds 7800, then 7802 through 7822, and skips 7801.
        /// </summary>
        public const int lockCollectionAndgeneratorList = 7800;

        public const int messageAvailableAndgeneratorList = 7802;

        public const int activeUriAndgeneratorList = 7803;

        public const int childWrapperAndgeneratorList = 7804;

        public const int reasonCacheAndgeneratorList = 7805;

        public const int parentHandlerAndgeneratorList = 7806;

        public const int categoryCacheAndgeneratorList = 7807;

        public const int optionsInstanceAndgeneratorList = 7808;

        public const int previousReasonAndgeneratorList = 7809;

        public const int idHandleAndgeneratorList = 7810;

        public const int propStoreInitializedAndgeneratorList = 7811;

        public const int nextDataAndgeneratorList = 7812;

        public const int addressAvailableAndgeneratorList = 7813;

        public const int previousSyncObjectAndgeneratorList = 7814;

        public const int valuesListAndgeneratorList = 7815;

        public const int variableCountAndgeneratorList = 7816;

        public const int nodeHeaderAndgeneratorList = 7817;

        public const int reasonAndgeneratorList = 7818;

        public const int nextLockAndgeneratorList = 7819;

        public const int dataLengthAndgeneratorList = 7820;

        public const int valuesIDAndgeneratorList = 7821;

        public const int syncObjectDisposedAndgeneratorList = 7822;

        /// <summary>
        /// The 7900 block holds 7900, then 7902 through 7914, and skips 7901.
        /// </summary>
        public const int dataMapAndgeneratorList = 7900;

        public const int urlEnabledAndgeneratorList = 7902;

        public const int uriAndgeneratorList = 7903;

        public const int rootWindowAndgeneratorList = 7904;

        public const int activeSessionAndgeneratorList = 7905;

        public const int rootAddressAndgeneratorList = 7906;

        public const int keywordsCacheAndgeneratorList = 7907;

        public const int nameEnabledAndgeneratorList = 7908;

        public const int lastManagerAndgeneratorList = 7909;

        public const int lastContainerAndgeneratorList = 7910;

        public const int sessionDisposedAndgeneratorList = 7911;

        public const int firstColorAndgeneratorList = 7912;

        public const int queryMapAndgeneratorList = 7913;

        public const int parentNameAndgeneratorList = 7914;

        /// <summary>
        /// The 8000 block holds 8000, then 8002 through 8018, and skips 8001.
        /// </summary>
        public const int previousLineAndgeneratorList = 8000;

        public const int previousCancelAndgeneratorList = 8002;

        public const int colorInstanceAndgeneratorList = 8003;

        public const int reasonMapAndgeneratorList = 8004;

        public const int uriInstanceAndgeneratorList = 8005;

        public const int logTokenAndgeneratorList = 8006;

        public const int windowLengthAndgeneratorList = 8007;

        public const int outputPositionAndgeneratorList = 8008;

        public const int reasonPositionAndgeneratorList = 8009;

        public const int cancelInstanceAndgeneratorList = 8010;

        public const int urlHandleAndgeneratorList = 8011;

        public const int lastWindowAndgeneratorList = 8012;

        public const int containerLengthAndgeneratorList = 8013;

        public const int idInitializedAndgeneratorList = 8014;

        public const int currentUrlAndgeneratorList = 8015;

        public const int queryIDAndgeneratorList = 8016;

        public const int filterEnabledAndgeneratorList = 8017;

        public const int currentCancelAndgeneratorList = 8018;

        /// <summary>
        /// The 8100 block holds 8100, then 8102 through 8109, and skips 8101.
        /// </summary>
        public const int addressDisposedAndgeneratorList = 8100;

        public const int keywordsHeaderAndgeneratorList = 8102;

        public const int containerCacheAndgeneratorList = 8103;

        public const int nodeTokenAndgeneratorList = 8104;

        public const int activeHandlerAndgeneratorList = 8105;

        public const int currentLockAndgeneratorList = 8106;

        public const int handlerHandleAndgeneratorList = 8107;

        public const int rootQueryAndgeneratorList = 8108;

        public const int keywordsEnabledAndgeneratorList = 8109;

        /// <summary>
        /// The 8200 block holds 8200, then 8202 through 8209, and skips 8201.
        /// </summary>
        public const int currentVersionAndgeneratorList = 8200;

        public const int sessionAndgeneratorList = 8202;

        public const int valuesEnabledAndgeneratorList = 8203;

        public const int handlerIDAndgeneratorList = 8204;

        public const int pathAvailableAndgeneratorList = 8205;

        public const int lineMapAndgeneratorList = 8206;

        public const int generatorTokenAndgeneratorList = 8207;

        public const int lockAndgeneratorList = 8208;

        public const int childContainerAndgeneratorList = 8209;

        /// <summary>
        /// The 8300 block holds 8300, then 8302 through 8309, and skips 8301.
        /// </summary>
        public const int currentManagerAndgeneratorList = 8300;

        public const int activeCancelAndgeneratorList = 8302;

        public const int childKeywordsAndgeneratorList = 8303;

        public const int optionsHandleAndgeneratorList = 8304;

        public const int urlIDAndgeneratorList = 8305;

        public const int propStorePositionAndgeneratorList = 8306;

        public const int uriListAndgeneratorList = 8307;

        public const int nameCountAndgeneratorList = 8308;

        public const int syncObjectCacheAndgeneratorList = 8309;

        /// <summary>
        /// The 8400 block holds 8400, then 8402 through 8415, and skips 8401.
        /// </summary>
        public const int rootUrlAndgeneratorList = 8400;

        public const int fontInitializedAndgeneratorList = 8402;

        public const int windowAvailableAndgeneratorList = 8403;

        public const int containerInstanceAndgeneratorList = 8404;

        public const int valuesCollectionAndgeneratorList = 8405;

        public const int userDataInstanceAndgeneratorList = 8406;

        public const int lineSetAndgeneratorList = 8407;

        public const int variableInstanceAndgeneratorList = 8408;

        public const int managerAvailableAndgeneratorList = 8409;

        public const int nameInitializedAndgeneratorList = 8410;

        public const int keywordsIDAndgeneratorList = 8411;

        public const int activeLockAndgeneratorList = 8412;

        public const int dataIDAndgeneratorList = 8413;

        public const int addressIDAndgeneratorList = 8414;

        public const int nameAvailableAndgeneratorList = 8415;

        /// <summary>
        /// The 8500 block holds 8500, then 8502 through 8506, and skips 8501.
        /// </summary>
        public const int outputCountAndgeneratorList = 8500;

        public const int sessionHandleAndgeneratorList = 8502;

        public const int lockTokenAndgeneratorList = 8503;

        public const int reasonDisposedAndgeneratorList = 8504;

        public const int currentVariableAndgeneratorList = 8505;

        public const int wrapperCollectionAndgeneratorList = 8506;

        /// <summary>
        /// The 8600 block holds 8600, then 8602 through 8607, and skips 8601.
        /// </summary>
        public const int colorCacheAndgeneratorList = 8600;

        public const int wrapperEnabledAndgeneratorList = 8602;

        public const int handlerMapAndgeneratorList = 8603;

        public const int currentContainerAndgeneratorList = 8604;

        public const int valuesInitializedAndgeneratorList = 8605;

        public const int namesAvailableAndgeneratorList = 8606;

        public const int namePositionAndgeneratorList = 8607;

        /// <summary>
        /// The 8700 block skips two values after its start, not one. It holds 8700, then 8703
        /// through 8717.
        /// </summary>
        public const int containerAvailableAndgeneratorList = 8700;

        /// <summary>
        /// Values 8701 and 8702 are skipped just before this entry.
        /// </summary>
        public const int previousGeneratorAndgeneratorList = 8703;

        public const int lockLengthAndgeneratorList = 8704;

        public const int windowCacheAndgeneratorList = 8705;

        public const int sessionListAndgeneratorList = 8706;

        public const int lastDataAndgeneratorList = 8707;

        public const int nameIDAndgeneratorList = 8708;

        public const int filterHeaderAndgeneratorList = 8709;

        public const int queryListAndgeneratorList = 8710;

        public const int categorySetAndgeneratorList = 8711;

        public const int fontInstanceAndgeneratorList = 8712;

        public const int childManagerAndgeneratorList = 8713;

        public const int previousUserDataAndgeneratorList = 8714;

        public const int generatorDisposedAndgeneratorList = 8715;

        public const int activeIdAndgeneratorList = 8716;

        public const int childFontAndgeneratorList = 8717;

        /// <summary>
        /// The 8800 block holds 8800, then 8803 through 8831, so 8801 and 8802 are skipped.
        /// </summary>
        public const int lastHandlerAndgeneratorList = 8800;

        public const int reasonHandleAndgeneratorList = 8803;

        public const int cancelDisposedAndgeneratorList = 8804;

        public const int categoryInstanceAndgeneratorList = 8805;

        public const int addressHandleAndgeneratorList = 8806;

        public const int childUrlAndgeneratorList = 8807;

        public const int currentFilterAndgeneratorList = 8808;

        public const int optionsAvailableAndgeneratorList = 8809;

        public const int queryTokenAndgeneratorList = 8810;

        public const int previousMessageAndgeneratorList = 8811;

        public const int outputAndgeneratorList = 8812;

        public const int messageHeaderAndgeneratorList = 8813;

        public const int fontEnabledAndgeneratorList = 8814;

        public const int queryEnabledAndgeneratorList = 8815;

        public const int managerListAndgeneratorList = 8816;

        public const int lastUserDataAndgeneratorList = 8817;

        public const int variableDisposedAndgeneratorList = 8818;

        public const int userDataListAndgeneratorList = 8819;

        public const int optionsIDAndgeneratorList = 8820;

        public const int idCacheAndgeneratorList = 8821;

        public const int handlerInitializedAndgeneratorList = 8822;

        public const int versionEnabledAndgeneratorList = 8823;

        public const int urlCountAndgeneratorList = 8824;

        public const int outputInstanceAndgeneratorList = 8825;

        public const int childMessageAndgeneratorList = 8826;

        public const int urlAndgeneratorList = 8827;

        public const int propStoreAvailableAndgeneratorList = 8828;

        public const int pathSetAndgeneratorList = 8829;

        public const int versionInitializedAndgeneratorList = 8830;

        public const int generatorInstanceAndgeneratorList = 8831;

        /// <summary>
        /// The 8900 block holds 8900, then 8902 through 8917, and skips 8901.
        /// </summary>
        public const int colorHeaderAndgeneratorList = 8900;

        public const int sessionIDAndgeneratorList = 8902;

        public const int syncObjectCollectionAndgeneratorList = 8903;

        public const int childLockAndgeneratorList = 8904;

        public const int userDataIDAndgeneratorList = 8905;

        public const int idCountAndgeneratorList = 8906;

        public const int pathEnabledAndgeneratorList = 8907;

        public const int outputLengthAndgeneratorList = 8908;

        public const int optionsEnabledAndgeneratorList = 8909;

        public const int childWindowAndgeneratorList = 8910;

        public const int logSetAndgeneratorList = 8911;

        public const int outputIDAndgeneratorList = 8912;

        public const int syncObjectAvailableAndgeneratorList = 8913;

        public const int wrapperHandleAndgeneratorList = 8914;

        public const int colorHandleAndgeneratorList = 8915;

        public const int addressLengthAndgeneratorList = 8916;

        public const int lastQueryAndgeneratorList = 8917;

        /// <summary>
        /// The 9000 block holds 9000, then 9002 through 9027, and skips 9001.
        /// </summary>
        public const int fontIDAndgeneratorList = 9000;

        public const int currentMessageAndgeneratorList = 9002;

        public const int generatorCacheAndgeneratorList = 9003;

        public const int cancelAvailableAndgeneratorList = 9004;

        public const int variableIDAndgeneratorList = 9005;

        public const int currentWrapperAndgeneratorList = 9006;

        public const int messageDisposedAndgeneratorList = 9007;

        public const int cancelHeaderAndgeneratorList = 9008;

        public const int rootOptionsAndgeneratorList = 9009;

        public const int childSessionAndgeneratorList = 9010;

        public const int nextQueryAndgeneratorList = 9011;

        public const int nextKeywordsAndgeneratorList = 9012;

        public const int rootReasonAndgeneratorList = 9013;

        public const int wrapperPositionAndgeneratorList = 9014;

        public const int rootFontAndgeneratorList = 9015;

        public const int logDisposedAndgeneratorList = 9016;

        public const int categoryLengthAndgeneratorList = 9017;

        public const int sessionEnabledAndgeneratorList = 9018;

        public const int fontMapAndgeneratorList = 9019;

        public const int lockIDAndgeneratorList = 9020;

        public const int lockAvailableAndgeneratorList = 9021;

        public const int timerIDAndgeneratorList = 9022;

        public const int windowDisposedAndgeneratorList = 9023;

        public const int fontPositionAndgeneratorList = 9024;

        public const int generatorIDAndgeneratorList = 9025;

        public const int colorSetAndgeneratorList = 9026;

        public const int categoryTokenAndgeneratorList = 9027;

        /// <summary>
        /// The 9100 block holds 9100, then 9102 through 9113, and skips 9101. Its last entry closes
        /// the AndgeneratorList series.
        /// </summary>
        public const int dataInstanceAndgeneratorList = 9100;

        public const int firstSessionAndgeneratorList = 9102;

        public const int dataTokenAndgeneratorList = 9103;

        public const int lastUriAndgeneratorList = 9104;

        public const int pathHandleAndgeneratorList = 9105;

        public const int rootNodeAndgeneratorList = 9106;

        public const int keywordsAvailableAndgeneratorList = 9107;

        public const int optionsMapAndgeneratorList = 9108;

        public const int filterCountAndgeneratorList = 9109;

        public const int timerHandleAndgeneratorList = 9110;

        public const int nextValuesAndgeneratorList = 9111;

        public const int fontLengthAndgeneratorList = 9112;

        /// <summary>
        /// At 9113 this is the final AndgeneratorList entry. Its first part, lastAddress, is the
        /// last single name in the class.
        /// </summary>
        public const int lastAddressAndgeneratorList = 9113;

        /// <summary>
        /// The Andfont series starts here at 9114 and runs to the end of the class. Its first parts
        /// follow the same order as the AndgeneratorList series: handlerCount, generatorList, font,
        /// propStoreLength and so on. It continues the 9100 block through 9125.
        /// </summary>
        public const int handlerCountAndfont = 9114;

        public const int generatorListAndfont = 9115;

        public const int fontAndfont = 9116;

        public const int propStoreLengthAndfont = 9117;

        public const int rootUriAndfont = 9118;

        public const int lockListAndfont = 9119;

        public const int namesHeaderAndfont = 9120;

        public const int captionPositionAndfont = 9121;

        public const int timerMapAndfont = 9122;

        public const int variablePositionAndfont = 9123;

        public const int optionsCountAndfont = 9124;

        public const int lineTokenAndfont = 9125;

        /// <summary>
        /// The 9200 block holds every value from 9200 through 9218, so 9201 is not skipped here.
        /// </summary>
        public const int variableListAndfont = 9200;

        public const int previousPropStoreAndfont = 9201;

        public const int firstCancelAndfont = 9202;

        public const int lastCaptionAndfont = 9203;

        public const int activePropStoreAndfont = 9204;

        public const int keywordsAndfont = 9205;

        public const int namesPositionAndfont = 9206;

        public const int timerSetAndfont = 9207;

        public const int outputTokenAndfont = 9208;

        public const int timerListAndfont = 9209;

        public const int nameDisposedAndfont = 9210;

        public const int dataCountAndfont = 9211;

        public const int cancelInitializedAndfont = 9212;

        public const int messageCountAndfont = 9213;

        public const int cancelLengthAndfont = 9214;

        public const int namesHandleAndfont = 9215;

        public const int logInitializedAndfont = 9216;

        public const int firstCategoryAndfont = 9217;

        public const int firstKeywordsAndfont = 9218;

        /// <summary>
        /// The 9300 block holds 9300, then 9302 through 9333, and skips 9301.
        /// </summary>
        public const int uriSetAndfont = 9300;

        public const int cancelHandleAndfont = 9302;

        public const int lineListAndfont = 9303;

        public const int containerAndfont = 9304;

        public const int nextMessageAndfont = 9305;

        public const int previousManagerAndfont = 9306;

        public const int firstUrlAndfont = 9307;

        public const int pathIDAndfont = 9308;

        public const int lineCountAndfont = 9309;

        public const int userDataMapAndfont = 9310;

        public const int variableLengthAndfont = 9311;

        public const int parentOptionsAndfont = 9312;

        public const int parentDataAndfont = 9313;

        public const int pathTokenAndfont = 9314;

        public const int urlMapAndfont = 9315;

        public const int outputHeaderAndfont = 9316;

        public const int filterLengthAndfont = 9317;

        public const int containerCollectionAndfont = 9318;

        public const int nextFilterAndfont = 9319;

        public const int userDataCacheAndfont = 9320;

        public const int previousValuesAndfont = 9321;

        public const int lockHandleAndfont = 9322;

        public const int lastFontAndfont = 9323;

        public const int previousFontAndfont = 9324;

        public const int outputInitializedAndfont = 9325;

        public const int sessionCacheAndfont = 9326;

        public const int propStoreAndfont = 9327;

        public const int parentFontAndfont = 9328;

        public const int parentOutputAndfont = 9329;

        public const int lastWrapperAndfont = 9330;

        public const int currentLogAndfont = 9331;

        public const int handlerCacheAndfont = 9332;

        public const int lockEnabledAndfont = 9333;

        /// <summary>
        /// The 9400 block holds every value from 9400 through 9407.
        /// </summary>
        public const int versionAndfont = 9400;

        public const int rootIdAndfont = 9401;

        public const int propStoreEnabledAndfont = 9402;

        public const int syncObjectEnabledAndfont = 9403;

        public const int captionInstanceAndfont = 9404;

        public const int childQueryAndfont = 9405;

        public const int firstOutputAndfont = 9406;

        public const int versionCollectionAndfont = 9407;

        /// <summary>
        /// The 9500 block holds every value from 9500 through 9508.
        /// </summary>
        public const int parentIdAndfont = 9500;

        public const int versionCountAndfont = 9501;

        public const int optionsInitializedAndfont = 9502;

        public const int firstUriAndfont = 9503;

        public const int dataPositionAndfont = 9504;

        public const int activeNodeAndfont = 9505;

        public const int managerCacheAndfont = 9506;

        public const int windowListAndfont = 9507;

        /// <summary>
        /// At 9508 this is the largest value in the class. A table sized by the highest value would
        /// need 9509 slots to index it.
        /// </summary>
        public const int valuesInstanceAndfont = 9508;
    }

}
