/// <summary>
/// Holds the game's shared lookup and tuning values as static fields: ad settings, scene names,
/// tags, layer numbers, preference keys and key prefixes, default save values, unlock prices, loot
/// amounts and damage factors. Per-level arrays are parallel and indexed by level 0 to 3, and
/// per-auto arrays by auto 0 to 1. Every field outside Index is a mutable static, so a write from
/// any code changes the value for every reader.
/// </summary>
public static class Constants {

    public static class Ads {
        public static string PUBLISHER_ID = "YOUR_HEYZAP_PUBLISHER_ID";
        public static float PROBABILITY   = 0.33f;
    }

    public static class Links {
        public static string URL_RATE     = "https://play.google.com/store/apps/details?id=com.telnevo.cuberace";
        public static string URL_VK       = "https://vk.com/telnevo";
        public static string URL_TWITTER  = "http://www.twitter.com";
        public static string URL_FACEBOOK = "http://www.facebook.com";
    }

    public static class Names {
        public static string SCENE_MENU    = "scene-menu";
        public static string SCENE_LEVEL_A = "scene-level-a";
        public static string SCENE_LEVEL_B = "scene-level-b";
        public static string SCENE_LEVEL_C = "scene-level-c";
        public static string SCENE_LEVEL_D = "scene-level-d";
    }

    public static class Tags {
        public static string AUTO   = "auto";
        public static string WHEEL  = "wheel";
        public static string RACER  = "racer";
        public static string BARRIER= "barrier";
        public static string BOX    = "box";
    }

    public static class Layers {
        public static int DEFAULT  = 0;
        public static int WHEEL    = 8;
        public static int PARTICLE = 9;
    }

    public static class Keys {
        public static string MUSIC     = "music";
        public static string SOUND     = "sound";
        public static string LEVEL     = "level";
        public static string AUTO      = "auto";
        public static string COINS     = "coins";
        public static string UNLOCK_LEVEL = "unlock_level_";
        public static string UNLOCK_AUTO  = "unlock_auto_";
        public static string UPGRADE      = "upgrade_";
        public static string CUP          = "cup_";
        public static string TIME         = "time_";
        public static string DISTANCE     = "distance_";
        public static string GEM_A        = "gem_a_";
        public static string GEM_B        = "gem_b_";
        public static string GEM_C        = "gem_c_";
        public static string STARS        = "stars_";
        public static string IS_GARAGE    = "is_garage";
    }

    public static class Text {
        /// <summary>
        /// Display labels, four for levels and two for autos, matching the lengths of
        /// Init.UNLOCK_LEVEL and Init.UNLOCK_AUTO so one index serves both.
        /// </summary>
        public static string[] LEVEL = { "LEVEL 1", "LEVEL 2", "LEVEL 3", "LEVEL 4" };
        public static string[] AUTO  = { "MODEL A", "MODEL B" };
    }

    public static class Init {
        public static float VALUE_MUSIC       = 0.5f;
        public static float VALUE_SOUND       = 0.5f;
        public static int   INDEX_LEVEL       = 0;
        public static int   INDEX_AUTO        = 0;
        public static int   COUNT_COINS       = 0;
        /// <summary>
        /// Only index 0 starts at 1; this length also fixes COUNT_LEVELS, so adding a level here
        /// means extending every per-level array, such as FINISH, STARS_TIME, Unlock.LEVEL and
        /// Text.LEVEL.
        /// </summary>
        public static int[] UNLOCK_LEVEL      = { 1, 0, 0, 0 };
        public static int[] UNLOCK_AUTO       = { 1, 0 };
        /// <summary>
        /// Sized from UNLOCK_AUTO, so adding an auto there adds an upgrade row; four columns are
        /// engine, wheels, fuel and health.
        /// </summary>
        public static int[,] UPGRADE          = new int[UNLOCK_AUTO.Length, 4];

        /// <summary>
        /// Static initializers run top to bottom, so these counts must stay below the arrays they
        /// measure; placed above, they would read a null array and the type initializer would
        /// throw.
        /// </summary>
        public static int COUNT_LEVELS        = Init.UNLOCK_LEVEL.Length;
        public static int COUNT_AUTOS         = Init.UNLOCK_AUTO.Length;

        public static int IS_GARAGE           = 0;

        public static int[] FINISH            = { 500, 500, 750, 1000 };
        public static int CUP                 = 0;
        public static float TIME              = 0.0f;
        public static int DISTANCE            = 0;
        public static int GEM                 = 0;
        public static int STARS               = 0;

        /// <summary>
        /// One row per level with three times each, every row descending; level 0 holds 60, 55 and
        /// 45.
        /// </summary>
        public static int[,] STARS_TIME       = { {60, 55, 45}, {70, 65, 60}, {95, 90, 85}, {140, 130, 115} };
    }

    public static class Unlock {
        /// <summary>
        /// Same index order as Init.UNLOCK_LEVEL; level 0 costs nothing.
        /// </summary>
        public static int[] LEVEL             = { 0, 100, 400, 800 };
        public static int[] AUTO              = { 0, 600 };
        /// <summary>
        /// Price of the next upgrade step, indexed by the current step count;
        /// ManagerMenuGame.setUpgrade treats a count of 10, the length, as maxed, and a count of 3
        /// needs 80 coins.
        /// </summary>
        public static int[] UPGRADE           = { 20, 40, 60, 80, 100, 120, 140, 160, 180, 200 };
    }

    public static class Loot {
        public static int COIN_A              = 1;
        public static int COIN_B              = 2;
        public static int COIN_C              = 5;
        public static int GEM                 = 50;
        public static int HEALTH              = 50;
    }

    public static class Damage {
        public static float FACTOR_AUTO       = 0.5f;
        public static float FACTOR_BARRIER    = 0.6f;
        public static float THRESHOLD         = 0.1f;
    }

    public static class Index {
        /// <summary>
        /// Declared const, unlike the other fields, so they can serve as switch case labels.
        /// </summary>
        public const int INDEX_AUTO_MODEL_A = 0;
        public const int INDEX_AUTO_MODEL_B = 1;
    }

}
