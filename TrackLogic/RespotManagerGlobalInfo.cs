/*
 * Keeps the respot timing thresholds in one shared object, made with defaults on first access or
 * replaced by Load from a file; Save writes the current one.
 */
using Shared.Utils;
namespace TrackLogic
{
    public class RespotManagerGlobalInfo
    {
        private static RespotManagerGlobalInfo instance = null;
        public static string defaultFilename = "GlobalData/RespotManager.xml";

        public float TimeOutOfTheTrackToRespot { get; set; }
        public float TimeGoingTheWrongDirectionToRespot { get; set; }

        public static RespotManagerGlobalInfo Instance
        {
            get
            {
                // Built lazily; a later Load swaps in another object, leaving references taken
                // earlier on the old one.
                if (instance == null)
                {
                    instance = new RespotManagerGlobalInfo();
                }
                return instance;
            }
        }

        public RespotManagerGlobalInfo()
        {
            this.TimeOutOfTheTrackToRespot = 5.0f;
            this.TimeGoingTheWrongDirectionToRespot = 2.0f;
        }

        public static RespotManagerGlobalInfo Load(string filename)
        {
            RespotManagerGlobalInfo loaded =
                GenericIO<RespotManagerGlobalInfo>.Load(filename);
            // A null result from GenericIO falls back to the defaults, which still replace
            // Instance.
            if (loaded == null)
            {
                loaded = new RespotManagerGlobalInfo();
            }
            instance = loaded;

            return instance;
        }

        public static bool Save(string filename)
        {
            // Saving before any Load writes freshly made defaults.
            return GenericIO<RespotManagerGlobalInfo>.Save(
                Instance, filename);
        }
  
    }
}
