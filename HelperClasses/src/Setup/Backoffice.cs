/*
 * Fetches a label configuration from a remote back-office page and maps it onto a LabelConfig
 * object. The constructor builds form-encoded post data once, from the culture, a custom key, the
 * caller's key, the app version and the machine id. RemoteConfig then calls Request, which posts
 * that data and retries once on failure. The reply is one string of fields separated by "__del__"
 * and read by position, with several link and banner fields blanked when the custom key is 2 or 3.
 * An empty or failed reply yields a config with renewal off and expiry set to 1000 days.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

using HelperClasses;

namespace Setup
{
    public class Backoffice
    {
        private string RemotePage { get; set; }
        private string PostData { get; set; }

        /// <summary>
        /// The key is inserted through its ToString form. Example: custom key null and culture "de"
        /// give "mark1=0&amp;lang=de", with labelid always fixed at 400.
        /// </summary>
        public Backoffice(object key)
        {
            string lang = Helper.MyCultureInfo();
            // With no arguments, String.Format returns the link text itself, except that doubled
            // braces collapse to single ones and a lone brace throws FormatException.
            RemotePage = String.Format(LabelSetup.BackofficeLink);
            int? custom1 = LabelSetup.GetCustom1Key();
            PostData =
                string.Format
                (
                    "all=1&labelid={0}&mark1={1}&lang={2}&key={3}&appver={4}&machineid={5}&pushpop=1",
                    400,
                    custom1 ?? 0,
                    lang ?? "en",
                    key,
                    Helper.VersionString,
                    FingerPrint.MachineId
                );            
        }

        /// <summary>
        /// Each field's meaning comes only from its index in the split reply, so the server's field
        /// order must match the index checks below.
        /// </summary>
        public LabelConfig RemoteConfig()
        {
            // Request yields null only after both attempts fail, and the fallback is an empty
            // string. Splitting "" gives one empty record, so only Buylink is assigned, as "".
            string resp = Request(false) ?? DefaultConfigString();
            string[] records = resp.Split(new string[] { "__del__" }, StringSplitOptions.None);
            LabelConfig config = new LabelConfig();

            // NeedsRenewal is cleared here and again after the loop, so an empty reply never
            // leaves it at its default.
            if (string.IsNullOrEmpty(resp))
            {
                config.NeedsRenewal = false;
            }

            int? custom1 = LabelSetup.GetCustom1Key();
            int intCustom1 = custom1 ?? 0;
            // When these arguments are not null, they are appended verbatim to every non-empty
            // link field. Banner and popup fields never get them.
            var readedArgs = Helper.ReadCommandLineArguments();
            // Indices 6 to 11, 14 and anything past 28 are read but ignored. A short reply leaves
            // the later fields unassigned.
            for (int i = 0; i < records.Length; i++)
            {
                string item = records[i];
                if (i == 0)
                {

                    if (!string.IsNullOrEmpty(item))
                    {
                        // Example: item "buy?a=1" with arguments "&src=7" gives "buy?a=1&src=7".
                        // An empty item stays empty, so nothing is added to a blank link.
                        config.Buylink = readedArgs != null ? string.Format("{0}{1}", item, readedArgs) : item;
                    }
                    else
                    {
                        config.Buylink = item;
                    }
                }
                else if (i == 1)
                {
                    // Custom key values 2 and 3 suppress this link. Any other value, including 0
                    // when the key is null, keeps it.
                    switch (intCustom1)
                    {
                        case 2:
                        case 3:
                            config.Aboutus = "";
                            break;
                        default:
                            if (!string.IsNullOrEmpty(item))
                            {
                                config.Aboutus = readedArgs != null ? string.Format("{0}{1}", item, readedArgs) : item;
                            }
                            else
                            {
                                config.Aboutus = item;
                            }
                            break;
                    }
                }
                else if (i == 2)
                {
                    switch (intCustom1)
                    {
                        case 2:
                        case 3:
                            config.Support = "";
                            break;
                        default:
                            if (!string.IsNullOrEmpty(item))
                            {
                                config.Support = readedArgs != null ? string.Format("{0}{1}", item, readedArgs) : item;
                            }
                            else
                            {
                                config.Support = item;
                            }
                            break;
                    }
                }
                else if (i == 3)
                {
                    switch (intCustom1)
                    {
                        case 2:
                        case 3:
                            config.Linkafterinstall = "";
                            break;
                        default:
                            if (!string.IsNullOrEmpty(item))
                            {
                                config.Linkafterinstall = readedArgs != null ? string.Format("{0}{1}", item, readedArgs) : item;
                            }
                            else
                            {
                                config.Linkafterinstall = item;
                            }
                            break;
                    }
                }
                else if (i == 4)
                {
                    switch (intCustom1)
                    {
                        case 2:
                        case 3:
                            config.Linkafteruninstall = "";
                            break;
                        default:
                            if (!string.IsNullOrEmpty(item))
                            {
                                config.Linkafteruninstall = readedArgs != null ? string.Format("{0}{1}", item, readedArgs) : item;
                            }
                            else
                            {
                                config.Linkafteruninstall = item;
                            }
                            break;
                    }
                }
                else if (i == 5)
                {
                    // Unlike the links at indices 1 to 4, the renew link is never blanked by the
                    // custom key.
                    if (!string.IsNullOrEmpty(item))
                    {
                        config.Buyrenew = readedArgs != null ? string.Format("{0}{1}", item, readedArgs) : item;
                    }
                    else
                    {
                        config.Buyrenew = item;
                    }
                }
                else if (i == 17)
                {
                    // Banner fields are copied raw, with no arguments appended, and are blanked
                    // for custom keys 2 and 3.
                    config.Bannerhometrial = (intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 18)
                {
                    config.Bannerhomelinktrial = (intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 19)
                {
                    config.Bannerhomepremium = (intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 20)
                {
                    config.Bannerhomelinkpremium = (intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 21)
                {
                    config.Bannerfix = (intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 22)
                {
                    config.Bannerlinkfix = (intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 12)
                {
                    // The raw text goes to LabelConfig's own setter method rather than a property,
                    // so any conversion happens there.
                    config.SplashTimeStr(item);
                }
                else if (i == 13)
                {
                    config.ShowSplashStr(item);
                }
                else if (i == 15)
                {
                    // Both update flags use LabelConfig.ToBool on the raw field text.
                    config.ForceUpdate = config.ToBool(item);
                }
                else if (i == 16)
                {
                    config.PushUpdate = config.ToBool(item);
                }
                else if (i == 23)
                {
                    // The phone number survives only for custom keys outside 0 to 3. Example: key
                    // 4 keeps it, and a null key, counted as 0, blanks it.
                    config.PhoneNum = (intCustom1 == 0 || intCustom1 == 1 || intCustom1 == 2 || intCustom1 == 3) ? "" : item;
                }
                else if (i == 24)
                {
                    config.ForcePopupGuid = item;
                }
                else if (i == 25)
                {
                    config.ForcePopupImage = item;
                }
                else if (i == 26)
                {
                    config.ForcePopupLink = item;
                }
                else if (i == 27)
                {
                    config.PushPopupTimeStr(item);
                }
                else if (i == 28)
                {
                    // IntOrInfinite converts the remaining-days field. Its result is overwritten
                    // below when the reply was empty.
                    config.WillExpireInDays = config.IntOrInfinite(item);
                }
            }

            // Runs after the loop, so for an empty reply these values win over anything the single
            // empty record set.
            if (string.IsNullOrEmpty(resp))
            {
                config.NeedsRenewal = false;
                config.WillExpireInDays = 1000;
            }

            // Covers replies with fewer than 24 records, where PhoneNum was never assigned, so
            // callers get "" rather than a possible null.
            if (string.IsNullOrEmpty(config.PhoneNum))
            {
                config.PhoneNum = "";
            }

            return config;
        }

        /// <summary>
        /// The empty default makes RemoteConfig take its no-reply path: renewal off and 1000 days.
        /// </summary>
        string DefaultConfigString()
        {
            return
                ""
            ;
        }

        /// <summary>
        /// Posts PostData to RemotePage and returns the whole response body as text. Any exception
        /// triggers one retry, and secondTime stops the recursion, so the method makes at most two
        /// attempts and then returns null.
        /// </summary>
        string Request(bool secondTime)
        {
            WebRequest req = WebRequest.Create(RemotePage);
            byte[] postBytes = Encoding.UTF8.GetBytes(PostData);
            req.Method = "POST";
            // The 10000 ms timeout, ten seconds, applies to each attempt, so a failing call can
            // take about twenty seconds in total.
            req.Timeout = 10000;
            req.ContentType = "application/x-www-form-urlencoded";
            // The length is the UTF-8 byte count, not the character count, which differs once the
            // culture or key holds non-ASCII text.
            req.ContentLength = postBytes.Length;
            try 
            {
                // The request stream must be closed before GetResponse, or the body is not
                // completed and the call can fail.
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(postBytes, 0, postBytes.Length);
                }

                using (WebResponse response = req.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch(Exception exc) 
            {
                // Only the message is written to the console; the exception is not rethrown.
                Console.WriteLine(exc.Message);
                if (!secondTime)
                {
                    return Request(true);
                }
                return null;
            }
        }
    }
}
