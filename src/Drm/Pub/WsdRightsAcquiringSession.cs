/*
 * Drives a two-step license acquisition through the native module and exposes the native rights
 * store behind the storage interface. RequestFirst sends the rights issuer request and remembers
 * the license_url query parameter of the returned location. RequestNext accepts only a URL that
 * matches this remembered address, so RequestFirst must run first. The store forwards removals to
 * the native rights functions and parses the JSON constraints into WsdConstraints, with the term
 * dates converted to local time.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Web;
using GarteRia.Toolbox.Serialization.Json.DataContractExtensions;

namespace GarteRia.Drm.Pub
{
    public class WsdRightsAcquiringSession
    {
        public class Result
        {
            public Result(int status, string location)
            {
                HttpStatusCode = status;
                HttpLocation = location;
            }

            /// <summary>
            /// HTTPステータスコード。
            /// </summary>
            public readonly int HttpStatusCode;

            /// <summary>
            /// HTTPのロケーションヘッダ値。
            /// </summary>
            public readonly string HttpLocation;

            /// <summary>
            /// HTTPステータスが正常終了であるかを表現する値を取得する。
            /// </summary>
            public bool IsHttpStatusCodeOk
            {
                get
                {
                    // Only exactly 200 counts as OK, so other 2xx codes and redirects do not.
                    return HttpStatusCode == 200;
                }
            }
        }

        public string LicenseUrl { get; private set; }

        public string UserAgent
        {
            get
            {
                return string.Format("{0}({1})",
                    typeof(WsdRightsAcquiringSession).FullName,
                    Assembly.GetExecutingAssembly().FullName
                    );
            }
        }

        public bool IsLicenseUrl(string url)
        {
            return Uri.Compare(new Uri(LicenseUrl), new Uri(url),
                UriComponents.StrongPort | UriComponents.Host | UriComponents.Path | UriComponents.Scheme,
                UriFormat.Unescaped,
                StringComparison.Ordinal) == 0;
        }

        private static string ExtractLicenseUrl(string url)
        {
            var uri = new Uri(url);
            var query = HttpUtility.ParseQueryString(uri.Query);
            return query["license_url"];
        }

        public Result RequestFirst(string rightsIssuer)
        {
            // Allows 4096 characters for the location, and Capacity is passed as the size
            // argument.
            var sb = new StringBuilder(4096);
            int sc;
            var ok = RsstpInterop.License_First(
                UserAgent, // User-Agent
                rightsIssuer, // RightsIssuerURI
                out sc, // HttpStatus
                sb, // HttpLocation
                sb.Capacity
            ) != 0;
            if (!ok) throw new Win32Exception();

            var result = new Result(sc, sb.ToString());

            // Each call overwrites LicenseUrl, so RequestNext always checks against the latest
            // first request.
            LicenseUrl = ExtractLicenseUrl(result.HttpLocation);

            return result;
        }

        public Result RequestNext(string licenseUrl)
        {
            if (!IsLicenseUrl(licenseUrl))
                throw new ArgumentException();

            var sb = new StringBuilder(4096);
            int sc;
            var ok = RsstpInterop.License_Final(
                UserAgent, // User-Agent
                licenseUrl, // LicenseURL
                out sc, // HttpStatus
                sb, // HttpLocation
                sb.Capacity
            ) != 0;
            if (!ok) throw new Win32Exception();

            return new Result(sc, sb.ToString());
        }
    }

    internal class WsdRightsStoreImp : WsdTerminalStorage.WsdRightsStore
    {
        internal static readonly WsdRightsStoreImp Singleton = new WsdRightsStoreImp();

        public WsdConstraints GetConstraintsOrNull(string contentUri, bool hideInterval)
        {
            string c;
            // A zero result throws Win32Exception built from the native last error.
            var ok = RsstpInterop.Rights_GetConstraints(contentUri, Convert.ToInt32(hideInterval), out c) != 0;
            if (!ok) throw new Win32Exception();

            // A null or empty string means no matching rights, which is reported as null instead
            // of being parsed.
            if (c == null || c == "")
                return null;

            var dto = JsonSerializerEx.FromJson<WsdConstraints>(c) as WsdConstraints;

            var term = dto.Term;
            // Null dates stay null; ToLocalTime treats a date of unspecified kind as UTC.
            ToLocalTime(ref term.StartDateOrNull);
            ToLocalTime(ref term.EndDateOrNull);

            return dto;
        }

        private static void ToLocalTime(ref DateTime? datetime)
        {
            datetime = datetime == null ? null : datetime.Value.ToLocalTime();
        }

        public void RemoveAllRights()
        {
            RsstpInterop.Rights_RemoveAll();
        }

        public void RemoveRights(string contentUri)
        {
            RsstpInterop.Rights_Remove(contentUri);
        }

        public void RemoveIneffectiveRights(string contentUri)
        {
            // Removes the rights only when the native validity check returns zero.
            if (RsstpInterop.Rights_IsValid(contentUri) == 0)
                RsstpInterop.Rights_Remove(contentUri);
        }
    }
}
