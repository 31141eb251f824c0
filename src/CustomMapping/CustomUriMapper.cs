/*
 * Rewrites navigation URIs: one containing both "EditVideoContent" and "FileId" gets
 * "SelectRecentVideo" replaced by "MainPage"; every other URI passes through unchanged.
 */
using System;
using System.Windows.Navigation;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace CustomMapping
{
    class CustomUriMapper : UriMapperBase
    {
        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "2", Justification = "Consider: Operation has already been overflowed")]
        public override Uri MapUri(Uri uri)
        {
            if (uri.ToString().Contains("EditVideoContent") && uri.ToString().Contains("FileId"))
            {
                string redirectUri = uri.ToString().Replace("SelectRecentVideo", "MainPage");
                // The rewritten text is always wrapped as a relative URI, whatever the incoming
                // URI's kind.
                return new Uri(redirectUri, UriKind.Relative);
            }
            else
            {
                return uri;
            }
        }
    }
}
