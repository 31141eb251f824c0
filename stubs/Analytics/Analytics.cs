/*
 * Stand-in for the Nokia.Analytics client library. Its service can't be had, so a handle is made
 * at once and each event it would send goes, as one line, to PHONE_ROOT/analytics.log, only while
 * the application's consent is Allowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PhoneStandIn;

namespace Nokia.Analytics
{
    public enum AnalyticsConsentStatus { NotSet, Allowed, Denied }

    public class AnalyticsPrivacyInfo
    {
        public AnalyticsConsentStatus ApplicationSpecificConsent { get; set; }
    }

    public class AnalyticsConfiguration
    {
        public int MinimumBundleSize { get; set; }
        public int MaximumBundlesInCache { get; set; }
        public string ApplicationLanguage { get; set; }
    }

    public class AnalyticsCustomParameters : Dictionary<string, string>
    {
    }

    public class AnalyticsHandle
    {
        private static readonly object Gate = new object();
        private static AnalyticsHandle _current;

        private AnalyticsHandle()
        {
            PrivacyInfo = new AnalyticsPrivacyInfo();
            Configuration = new AnalyticsConfiguration();
        }

        public AnalyticsPrivacyInfo PrivacyInfo { get; private set; }
        public AnalyticsConfiguration Configuration { get; private set; }

        /// <summary>Makes the app's handle and hands it to the proxy, which raises its notification.</summary>
        public static void BeginGetInstanceAsync(string applicationKey, string applicationName, string applicationVersion, AnalyticsHandleAsyncProxy proxy)
        {
            _current = new AnalyticsHandle();
            proxy.Constructed(_current);
        }

        public static void Activate(string screen)
        {
            if (_current != null)
            {
                _current.Log("Activate", screen, null);
            }
        }

        public static void Deactivate(string screen)
        {
            if (_current != null)
            {
                _current.Log("Deactivate", screen, null);
            }
        }

        internal void Log(string activity, string screen, AnalyticsCustomParameters parameters)
        {
            if (PrivacyInfo.ApplicationSpecificConsent != AnalyticsConsentStatus.Allowed)
            {
                return;
            }
            string values = parameters == null ? "" : string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value));
            lock (Gate)
            {
                File.AppendAllText(Path.Combine(Device.Folder(), "analytics.log"), activity + "\t" + screen + "\t" + values + Environment.NewLine);
            }
        }
    }

    public class AnalyticsHandleAsyncInstanceArgs
    {
        public enum Result { Success, Failure }

        public Result ConstructionResult { get; internal set; }
        public AnalyticsHandle Handle { get; internal set; }
    }

    public class AnalyticsHandleAsyncProxy
    {
        public AnalyticsHandle Handle { get; private set; }

        public event Action<AnalyticsHandleAsyncInstanceArgs> HandleConstructionNotification;

        public void Start(string screen, AnalyticsCustomParameters parameters)
        {
            Log("Start", screen, parameters);
        }

        public void Stop(string screen)
        {
            Log("Stop", screen, null);
        }

        /// <summary>One user activity on a screen, with its parameters.</summary>
        public void LogActivity(string screen, string activity, AnalyticsCustomParameters parameters)
        {
            Log(activity, screen, parameters);
        }

        internal void Constructed(AnalyticsHandle handle)
        {
            Handle = handle;
            Action<AnalyticsHandleAsyncInstanceArgs> handler = HandleConstructionNotification;
            if (handler != null)
            {
                handler(new AnalyticsHandleAsyncInstanceArgs { ConstructionResult = AnalyticsHandleAsyncInstanceArgs.Result.Success, Handle = handle });
            }
        }

        private void Log(string activity, string screen, AnalyticsCustomParameters parameters)
        {
            if (Handle != null)
            {
                Handle.Log(activity, screen, parameters);
            }
        }
    }
}
