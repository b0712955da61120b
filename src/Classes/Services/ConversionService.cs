/*
 * Maps printer setting lines of the form key:value between two setting vocabularies, CLNX and
 * ZEUS, using a list of conversion rules filtered by the printer's firmware version. ConvertLine
 * and ExcludeLine both go through GetConversionByLine, which matches a rule on key and value. It
 * then picks the newest rule whose firmware version does not exceed the current one and falls back
 * to a rule with no version. Lines pass through untouched when no rules were supplied.
 */
using AIOTV2.Models;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AIOTV2.Classes.Services
{
    public class ConversionService
    {
        private readonly List<SaveAndApplyConversion> _conversionData;
        private readonly string _firmwareVersion;
        private readonly string _sourcePrinterSeries;
        private readonly bool _apiSuccess;
        private readonly string[] zeusSeries = { "CL4-SXR", "CL6-SXR" };

        public ConversionService(List<SaveAndApplyConversion> conversionData, string firmwareVersion, string printerSeries)
        {
            _conversionData = conversionData ?? new List<SaveAndApplyConversion>();
            _firmwareVersion = firmwareVersion;
            _sourcePrinterSeries = printerSeries;
            // Non-empty rule data counts as a successful load; with an empty or null list, every
            // lookup by line returns null.
            _apiSuccess = _conversionData.Any();
        }

        public bool ExcludeLine(string line)
        {
            var conversion = GetConversionByLine(line);
            if (conversion == null) return false;

            // RW is compared after trimming and ignoring case, so " r " counts as read-only.
            bool isReadOnly = !string.IsNullOrWhiteSpace(conversion.RW) && conversion.RW.Trim().Equals("R", StringComparison.OrdinalIgnoreCase);
            bool isWriteOnly = !string.IsNullOrWhiteSpace(conversion.RW) && conversion.RW.Trim().Equals("W", StringComparison.OrdinalIgnoreCase);
            return isReadOnly || isWriteOnly || conversion.Optional;
        }

        public string ConvertLine(string line)
        {
            // Lines from ZEUS-series source printers, matched case-insensitively, are returned
            // unchanged.
            if (string.IsNullOrWhiteSpace(line) || !line.Contains(':') || !_apiSuccess || zeusSeries.Contains(_sourcePrinterSeries, StringComparer.OrdinalIgnoreCase))
                return line;

            // Splitting at the first colon only keeps colons inside values, so "ip:1:2" gives key
            // "ip" and value "1:2".
            string[] parts = line.Split(':', 2);
            string key = parts[0].Trim();
            string value = parts[1].Trim();

            var conversion = GetConversionByLine(line);
            // If the matched rule has a null field, or nothing matched, the original key or value
            // is kept.
            string convertedKey = conversion?.ZEUS_SettingKey ?? key;
            string convertedValue = conversion?.ZEUS_Value ?? value;

            return $"{convertedKey}:{convertedValue}";
        }

        public SaveAndApplyConversion GetConversionByZeusSettingKey(string settingKey, string sourceValue)
        {
            bool isZeusSeries = zeusSeries.Contains(_sourcePrinterSeries, StringComparer.OrdinalIgnoreCase);
            var candidates = _conversionData.Where(c => c.ZEUS_SettingKey == settingKey &&
                (string.IsNullOrEmpty(c.ZEUS_Value) || string.IsNullOrEmpty(sourceValue) || c.ZEUS_Value == sourceValue));

            // A rule qualifies when its firmware version is the current one or older, and the
            // newest of those wins. Parse cannot throw here because the filter passes only
            // versions that TryParse accepted.
            var result = candidates
                .Where(c => IsApplicableVersion(c.ZEUS_FirmwareVersion, _firmwareVersion))
                .OrderByDescending(c => NuGetVersion.Parse(c.ZEUS_FirmwareVersion))
                .FirstOrDefault();

            if (result == null)
                result = candidates.FirstOrDefault(c => string.IsNullOrEmpty(c.ZEUS_FirmwareVersion));

            // For non-ZEUS sources, a last resort matches on the CLNX key alone and ignores both
            // value and firmware version.
            if (!isZeusSeries && result == null)
                result = _conversionData.FirstOrDefault(c => c.CLNX_SettingKey == settingKey);

            return result;
        }

        private SaveAndApplyConversion GetConversionByLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line) || !line.Contains(':') || !_apiSuccess)
                return null;

            string[] parts = line.Split(':', 2);
            string key = parts[0].Trim();
            string value = string.IsNullOrEmpty(parts[1].Trim()) ? null : parts[1].Trim();

            bool isZeusSeries = zeusSeries.Contains(_sourcePrinterSeries, StringComparer.OrdinalIgnoreCase);
            // Because && binds tighter than ||, a rule matches when its key equals the line key
            // and either both of its values are blank, which acts as a wildcard, or its
            // series-specific value equals the line value.
            var candidates = _conversionData.Where(c => (isZeusSeries ? c.ZEUS_SettingKey : c.CLNX_SettingKey) == key &&
                (string.IsNullOrWhiteSpace(c.CLNX_Value) && string.IsNullOrWhiteSpace(c.ZEUS_Value) || (isZeusSeries ? c.ZEUS_Value : c.CLNX_Value) == value));

            // With current firmware "2.1.0" and rules at "1.9", "2.0" and "2.2", the "2.2" rule is
            // excluded and "2.0" wins as the newest applicable version.
            var result = candidates
                .Where(c => IsApplicableVersion(c.ZEUS_FirmwareVersion, _firmwareVersion))
                .OrderByDescending(c => NuGetVersion.Parse(c.ZEUS_FirmwareVersion))
                .FirstOrDefault();

            if (result == null)
                result = candidates.FirstOrDefault(c => string.IsNullOrEmpty(c.ZEUS_FirmwareVersion));

            return result;
        }

        private bool IsApplicableVersion(string dbVersion, string currentVersion)
        {
            if (string.IsNullOrWhiteSpace(dbVersion))
                return false;

            if (!NuGetVersion.TryParse(dbVersion, out var dbNuGetVersion))
                return false;

            // An unparsable current version disqualifies every versioned rule, which leaves only
            // the unversioned fallback.
            if (!NuGetVersion.TryParse(currentVersion, out var currentNuGetVersion))
                return false;

            // Compared by NuGet rules, so "1.2" equals "1.2.0".
            return currentNuGetVersion >= dbNuGetVersion;
        }
    }
}
