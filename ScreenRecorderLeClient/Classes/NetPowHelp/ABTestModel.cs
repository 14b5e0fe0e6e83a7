using System.Collections.Generic;

namespace ScreenRecorderLeClient.Classes.NetPowHelp
{
    /// <summary>
    /// Read from JSON in two places: one A/B test of the config file (isOpen, ab_config) and the
    /// click data the installer saved (qhclickid, orginUrl, downExeName).
    /// </summary>
    public class ABTestModel
    {
        /// <summary>
        /// "1" while the test runs.
        /// </summary>
        public string isOpen { get; set; }

        /// <summary>
        /// One entry per group: its name and its share, e.g. [{"a":"0.3"},{"b":"0.7"}].
        /// </summary>
        public List<Dictionary<string, string>> ab_config { get; set; }

        public string qhclickid { get; set; }

        public string orginUrl { get; set; }

        public string downExeName { get; set; }
    }
}
