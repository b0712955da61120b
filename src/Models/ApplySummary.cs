/*
 * Result of applying settings to a target: the target's raw response plus four lists sorting each
 * setting as succeeded, failed, present only on the target, or excluded. Each SettingField keeps a
 * setting's keys, display names in three languages, source and target values, RW text and an
 * Optional flag.
 */
namespace AIOTV2.Models
{
    public class ApplySummary
    {
        public string TargetResponse { get; set; }
        /// <summary>
        /// Each list starts empty, so callers can Add entries without checking for null first.
        /// </summary>
        public List<SettingField> SuccessSettings { get; set; } = new List<SettingField> { };
        public List<SettingField> FailedSettings { get; set; } = new List<SettingField> { };
        public List<SettingField> OnlyInTargetSettings { get; set; } = new List<SettingField> { };
        public List<SettingField> ExcludedSettings { get; set; } = new List<SettingField> { };
        public class SettingField
        {
            public string SettingKey { get; set; }
            public string OriginalSettingKey { get; set; }
            public string EN_DisplayName { get; set; }
            public string JP_DisplayName { get; set; }
            public string CN_DisplayName { get; set; }
            public string SourceValue { get; set; }
            public string TargetValue { get; set; }
            public string RW { get; set; }
            public bool Optional { get; set; }
        }
    }
}
