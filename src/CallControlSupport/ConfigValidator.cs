/*
 * Checks the partner key, app id and app name of a Config at start-up and reports most problems as
 * log warnings instead of stopping the SDK. ValidateConfig calls the three per-key checks in a
 * fixed order. Each check throws a NullReferenceException for a missing value and a
 * FenlarioException of type InitError for a malformed one, and ValidateConfig turns both into
 * warnings. A partner key is valid only when its first dash-separated segment equals a CRC16 of
 * the rest of the key. AddConfigInfo can append setup guidance to a message.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Fenlario.NET.Sdk.Comm.Helpers;
using Fenlario.NET.Sdk.Core;
using Fenlario.NET.Sdk.Core.Types;
using Fenlario.NET.Sdk.ToolsAndHelpers;

namespace CallControlSupport
{
    internal static class ConfigValidator
    {
        public static void ValidateConfig(Config config, ILogEventStream logger)
        {
            try
            {
                // All three checks share one try block, so the first exception skips the checks
                // after it. For example, a missing partner key means AppId and AppName are never
                // checked.
                ValidatePartnerKey(config.PartnerKey);
                ValidateAppId(config.AppId);
                ValidateAppName(config.AppName);
            }
            catch (NullReferenceException nullException)
            {
                // Missing values are logged as warnings and swallowed, so construction carries on
                // with the null or empty key.
                LogExtensions.LogMessage(logger, nullException.Message, LogLevel.Warning, StackLayer.NetLib);
            }
            catch (FenlarioException fenlarioException)
            {
                // Init errors only warn and the kit keeps running; any other FenlarioException is
                // logged and rethrown to the caller.
                if (fenlarioException.Type == ErrorType.InitError)
                {
                    LogExtensions.LogMessage(logger, fenlarioException.Message, LogLevel.Warning, StackLayer.NetLib);
                }
                else
                {
                    LogExtensions.LogException(logger, fenlarioException, StackLayer.NetLib);
                    // A bare throw rethrows the same exception object with its original stack
                    // trace.
                    throw;
                }
            }
        }

        public static void ValidatePartnerKey(string partnerKey)
        {
            // Null and empty are treated alike here. The full setup guidance is attached because
            // showInfo is true.
            if (string.IsNullOrEmpty(partnerKey))
            {
                throw new NullReferenceException(AddConfigInfo("No PartnerKey provided.", true));
            }
            if (!ValidateAgainstMachineIdentifier(partnerKey))
            {
                throw new FenlarioException(AddConfigInfo("Invalid PartnerKey.", true), ErrorType.InitError);
            }
        }

        /// <summary>
        /// The first part of the PartnerKey is a CRC16 checksum of the remaining parts.
        /// </summary>
        private static bool ValidateAgainstMachineIdentifier(string partnerKey)
        {
            // For the key "1a2b-abc-def", checksum is "1a2b" and machineHash is "abc-def", because
            // the Join puts back the dashes that the Split removed.
            var parts = partnerKey.Split('-');
            var checksum= parts[0];
            var machineHash = string.Join("-",parts.Skip(1));
            
            // The CRC runs over the ASCII bytes of machineHash and is rendered as hexadecimal with
            // at least four digits.
            var crc = new Crc16(CodeSet.Maximum).Compute(Encoding.ASCII.GetBytes(machineHash)).ToString("X4").PadLeft(4, '0');
            var expectedChecksum = crc.ToLower();

            // Both sides are lower-cased, so the checksum segment may be written in either case.
            return checksum.ToLower() == expectedChecksum;
        }
        
        public static void ValidateAppId(string appId)
        {
            if (string.IsNullOrEmpty(appId))
            {
                throw new NullReferenceException(AddConfigInfo("No AppId provided.", true));
            }
            // The length checks run before the pattern check, so a two-character id such as "ab"
            // reports the length error. These AppId messages carry no setup guidance.
            if (appId.Length < 3)
            {
                throw new FenlarioException(AddConfigInfo("AppId should be minimum 3 characters."), ErrorType.InitError);
            }
            if (appId.Length > 100)
            {
                throw new FenlarioException(AddConfigInfo("AppId should be no longer than 100 characters."), ErrorType.InitError);
            }
            // The id must be letters, digits, dashes or underscores from start to end. "my-app_1"
            // passes, while "my app" fails on the space.
            var appIdRegex = new Regex(@"^[A-Za-z0-9\-_]+$");
            if (!appIdRegex.IsMatch(appId))
            {
                throw new FenlarioException(AddConfigInfo("AppId is invalid. Should consist of letters, numbers, underscores or dashes."), ErrorType.InitError);
            }
        }

        public static void ValidateAppName(string appName)
        {
            if (string.IsNullOrEmpty(appName))
            {
                // An empty name only leads to a warning through ValidateConfig. This method itself
                // does not substitute AppId.
                throw new NullReferenceException(AddConfigInfo("No AppName provided. Will fallback to using AppId as name."));
            }
            if (appName.Length > 100)
            {
                throw new FenlarioException(AddConfigInfo("AppName should be no longer than 100 characters."), ErrorType.InitError);
            }
            // The ASCII check comes first, so a name such as "Café" gets the ASCII message rather
            // than the general pattern message.
            var appNameRegexAscii = new Regex(@"^[\x20-\x7F]*$");
            if (!appNameRegexAscii.IsMatch(appName))
            {
                throw new FenlarioException(AddConfigInfo("AppName can only contain ASCII characters"), ErrorType.InitError);
            }
            // The first character must be a letter or digit, and after it letters, digits, spaces,
            // '&' and '-' are allowed. "A & B" passes, while " AB" and "-AB" fail.
            var appNameRegex = new Regex(@"^[A-Za-z0-9]+[A-Za-z0-9 &-]*$");
            if (!appNameRegex.IsMatch(appName))
            {
                throw new FenlarioException(AddConfigInfo("AppName is invalid. Name should consist of letters, numbers, spaces, ampersands and dashes. Name should not begin with spaces, ampersands or dashes."), ErrorType.InitError);
            }
        }    

        /// <summary>
        /// With showInfo the guidance block is appended after a newline. Otherwise the message is
        /// returned unchanged.
        /// </summary>
        private static string AddConfigInfo(string message, bool showInfo = false)
        {
            string info = @"
                Add keys to the config object on initialization.
                E.g. var config = new Config(
                    partnerKey: 'my-partner-key-from-developer-zone',
                    appId: 'my-self-chosen-app-id',
                    appName: 'My App Name'
                );

                Please obtain a valid partner key from https://developer.example.
                The key will ensure interoperability with other Fenlario apps and services, and mitigate
                some co-existence issues with other softphone applications.

                The package will continue to work without the keys, but we do not recommend production release
                without it. Read more on the Developer Zone.
            ";

            return showInfo ? $"{message}\n{info}" : message;
        }
    }    
}
