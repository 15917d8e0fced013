/*
 * Declares the data shapes the app exchanges as JSON through Newtonsoft.Json and stores through
 * sqlite-net attributes, plus a few computed display properties. Most classes are plain property
 * bags. Some come in pairs, such as jobsubcat and wsJobsubcat, where the ws form holds every
 * member as a string. The Download forms add a nested list of sub-items. Only category and job
 * carry table and column mapping. Only job and jobcat compute values, and they read MAUI
 * Preferences on each property access, so their results follow stored settings such as the online
 * state and the selected category.
 */
namespace SafetyInspection.Models
{
    using System.Collections.Generic;

    using System.Net.Http;
    using Microsoft.Maui.Storage;
    using SQLite;
    using Newtonsoft.Json;
    /// <summary>
    /// Each property is serialized under the short key in its JsonProperty attribute, so the C#
    /// names can change without changing the JSON, but changing a key changes what is read and
    /// written. Every option is held as a string, not a bool. The class differs from
    /// accountSettings only by letter case, and C# treats the two as separate types.
    /// </summary>
    public class AccountSettings
    {
        [JsonProperty(PropertyName = "aer")]
        public string AccountEmailRoot { get; set; }
        [JsonProperty(PropertyName = "aef")]
        public string AccountEmailFormat { get; set; }
        [JsonProperty(PropertyName = "ae")]
        public string AccountEmail { get; set; }
        [JsonProperty(PropertyName = "an")]
        public string AccountName { get; set; }
        [JsonProperty(PropertyName = "upn")]
        public string UsePositiveNegative { get; set; }
        [JsonProperty(PropertyName = "uc")]
        public string UseCause { get; set; }
        [JsonProperty(PropertyName = "usr")]
        public string UseSeverityRating { get; set; }
        [JsonProperty(PropertyName = "uat")]
        public string UseActionTaken { get; set; }
        [JsonProperty(PropertyName = "ujb")]
        public string UseJobBank { get; set; }
        [JsonProperty(PropertyName = "uco")]
        public string UseCompany { get; set; }
        [JsonProperty(PropertyName = "se")]
        public string SendObsEmail { get; set; }
        [JsonProperty(PropertyName = "sel")]
        public string SendObsEmailLevel { get; set; }
        [JsonProperty(PropertyName = "ugl")]
        public string UseGeoLocation { get; set; }
    }

    public class menu
    {
        public string t { get; set; }
        public string a { get; set; }
        public int au { get; set; }
        public int o { get; set; }
        public int oo { get; set; }
    }

    public class cattype
    {
        public string n { get; set; }
        public string r { get; set; }
    }

    public class company
    {
        public int i { get; set; }
        public string n { get; set; }
        public int u { get; set; }
    }

    /// <summary>
    /// Carries a single int id and nothing else; CategoryArchive and SubCategoryArchive follow the
    /// same one-id shape.
    /// </summary>
    public class companyArchive
    {
        public int CustomerId { get; set; }
    }

    public class jobTypes
    {
        public int id { get; set; }
        public string jt { get; set; }
        public string rt { get; set; }
    }

    public class userSettings
    {
        public string dm { get; set; }
        public string dr { get; set; }
    }

    public class reportDefaultSettings
    {
        public string custom { get; set; }
        public string tId { get; set; }
        public string dt { get; set; }
        public string cl { get; set; }
        public string p { get; set; }
        public string r { get; set; }
        public string s { get; set; }
    }

    public class reportTypeSettings
    {
        public string i { get; set; }
        public string n { get; set; }
        public string t { get; set; }
        public string d { get; set; }
        public string o { get; set; }
        public string a { get; set; }
    }

    public class reportEmails
    {
        public string c { get; set; }
        public string e { get; set; }
        public string f { get; set; }
        public string cc { get; set; }
        public string ccn { get; set; }
        public string id { get; set; }
        public string j { get; set; }
    }

    public class admin
    {
        public string usePlanGrid { get; set; }
        public string useProcore { get; set; }
        public string n { get; set; }
        public string i { get; set; }
    }

    public class planGridProject
    {
        public string n { get; set; }
        public string i { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so Newtonsoft reads and writes its properties under their
    /// own short names. wsAccountSettings uses different, longer property names, and no code here
    /// converts between the two.
    /// </summary>
    public class accountSettings
    {
        public string fOne { get; set; }
        public string fTwo { get; set; }
        public string fThree { get; set; }
        public string mon { get; set; }
        public string mov { get; set; }
        public string mtn { get; set; }
        public string mtv { get; set; }
        public string ujb { get; set; }
        public string cgf { get; set; }
        public string rdiv { get; set; }
        public string rl { get; set; }
        public string rsc { get; set; }
        public string rpt { get; set; }
        public string rgc { get; set; }
        public string rdesc { get; set; }
        public string re { get; set; }
        public string rc { get; set; }
        public string rcc { get; set; }
        public string sci { get; set; }
        public string dtsip { get; set; }
    }

    /// <summary>
    /// Every member is a string, including the Require and Include options, so any yes/no test on
    /// them has to compare text.
    /// </summary>
    public class wsAccountSettings
    {
        public string f1 { get; set; }
        public string f2 { get; set; }
        public string f3 { get; set; }
        public string miscOneName { get; set; }
        public string miscOneValue { get; set; }
        public string miscTwoName { get; set; }
        public string miscTwoValue { get; set; }
        public string useJobBank { get; set; }
        public string cgf { get; set; }
        public string RequireDivision { get; set; }
        public string RequireLocation { get; set; }
        public string RequireSiteContact { get; set; }
        public string RequirePositionTitle { get; set; }
        public string RequireGenContractor { get; set; }
        public string RequireDescription { get; set; }
        public string RequireEmployees { get; set; }
        public string RequireContractors { get; set; }
        public string RequireClosingComments { get; set; }
        public string SubContractorInclude { get; set; }
        public string DefaultToScheduledInProgress { get; set; }
    }

    public class severityRatings
    {
        public string i { get; set; }
        public string dn { get; set; }
        public string n { get; set; }
    }



    /// <summary>
    /// Members are identical to severityRatings, but the types are distinct, so moving a value from
    /// one to the other means copying each field.
    /// </summary>
    public class contributingFactors
    {
        public string i { get; set; }
        public string dn { get; set; }
        public string n { get; set; }
    }

    public class responsibleParties
    {
        public string i { get; set; }
        public string n { get; set; }
    }


    public class responsiblePartiesCustomerExcludes
    {
        public string i { get; set; }
        public string c { get; set; }
    }

    /// <summary>
    /// Same members as responsiblePartiesCustomerExcludes; only the type tells the two lists apart.
    /// </summary>
    public class responsiblePartiesCustomerIncludes
    {
        public string i { get; set; }
        public string c { get; set; }
    }
    /// <summary>
    /// This is not the type mapped to the SQLite table named cat; that mapping belongs to category
    /// through its Table attribute.
    /// </summary>
    public class cat
    {
        public int c { get; set; }
        public string n { get; set; }
        public string r { get; set; }
        public int j { get; set; }
        public int jc { get; set; }
        public string m { get; set; }
        public string i { get; set; }
        public int s { get; set; }
    }
    public class wsCat
    {
        public int c { get; set; }
        public string r { get; set; }
        public string cn { get; set; }
        public string cs { get; set; }
    }

    /// <summary>
    /// Repeats the four members of wsCat and adds subCats, so an item and its sub-items deserialize
    /// together from one JSON object.
    /// </summary>
    public class catDownload
    {
        public int c { get; set; }
        public string r { get; set; }
        public string cn { get; set; }
        public string cs { get; set; }
        /// <summary>
        /// Stays null, not empty, when the JSON has no subCats key, because nothing initializes the
        /// list.
        /// </summary>
        public List<wsSubCat> subCats { get; set; }
    }
    public class CategoryArchive
    {
        public int CatId { get; set; }
    }
    /// <summary>
    /// The Table attribute makes sqlite-net read and write this class in the table cat. Its column
    /// names and JSON keys are the same, so a row and a JSON object share the keys c and n.
    /// </summary>
    [Table("cat")]
    public class category
    {
        [Column("c"), JsonProperty(PropertyName = "c")]
        public int c { get; set; }

        [Column("n"), JsonProperty(PropertyName = "n")]
        public string n { get; set; }
    }

    public class subcat
    {
        public int s { get; set; }
        public int c { get; set; }
        public string n { get; set; }
        public string i { get; set; }
        public int j { get; set; }
        public int jc { get; set; }
        public string yb { get; set; }
        public string nb { get; set; }
        public int p { get; set; }
        public int f { get; set; }
        public int m { get; set; }
        public int st { get; set; }
        public string nr { get; set; }
    }

    public class wsSubCat
    {
        public int s { get; set; }
        public int c { get; set; }
        public string r { get; set; }
        public string sn { get; set; }
        public string ss { get; set; }
        public string nr { get; set; }
    }
    public class SubCategoryArchive
    {
        public int SubCatId { get; set; }
    }

    public class jobBankGroups
    {
        public int g { get; set; }
        public string n { get; set; }
    }

    /// <summary>
    /// Holds an int and a string like jobBankGroups but under other names. JSON shaped for one
    /// leaves the other's members at their defaults, since Newtonsoft ignores unmatched keys by
    /// default.
    /// </summary>
    public class wsJobBankGroups
    {
        public int jbg { get; set; }
        public string gn { get; set; }
    }

    /// <summary>
    /// Has the same members as jobs except jbjid, which only jobs adds.
    /// </summary>
    public class jobBankJobs
    {
        public int j { get; set; }
        public string n { get; set; }
        public string cn { get; set; }
        public int ci { get; set; }
        public string d { get; set; }
        public string dv { get; set; }
        public string l { get; set; }
        public string t { get; set; }
        public string c { get; set; }
        public string s { get; set; }
        public string p { get; set; }
        public string g { get; set; }
        public int m { get; set; }
        public string r { get; set; }
        public int i { get; set; }
        public string u { get; set; }
        public int o { get; set; }
        public string pe { get; set; }
        public int oj { get; set; }
        public string dd { get; set; }
        public string scl { get; set; }
        public string sinp { get; set; }
        public string siURL { get; set; }
        public string sid { get; set; }
        public int includeCCs { get; set; }
        public string dueDate { get; set; }
        public string sinpt { get; set; }
        public string siURLt { get; set; }
        public string sidt { get; set; }
        public string pgp { get; set; }
    }

    /// <summary>
    /// Members match jobcomments one for one, so copying between them is a plain field-by-field
    /// assignment.
    /// </summary>
    public class jobBankJobsComments
    {
        public int j { get; set; }
        public string cc { get; set; }
        public string dm { get; set; }
        public string pm { get; set; }
        public string cm { get; set; }
        public int ne { get; set; }
        public int nc { get; set; }
        public string mo { get; set; }
        public string mt { get; set; }
    }

    /// <summary>
    /// Most member names match those of jobBankJobs and jobBankJobsComments, gathered into one flat
    /// object, plus m1, m2, desc, jc and mj. Here ne and nc are strings, where the comment class
    /// holds them as int.
    /// </summary>
    public class wsJobBankJobs
    {
        public int j { get; set; }
        public string n { get; set; }
        public string c { get; set; }
        public int ci { get; set; }
        public string d { get; set; }
        public string dv { get; set; }
        public string l { get; set; }
        public string t { get; set; }
        public string cu { get; set; }
        public string s { get; set; }
        public string p { get; set; }
        public string g { get; set; }
        public int m { get; set; }
        public string rt { get; set; }
        public int i { get; set; }
        public string u { get; set; }
        public int o { get; set; }
        public string pe { get; set; }
        public int oj { get; set; }
        public string dd { get; set; }
        public string scl { get; set; }
        public string sinp { get; set; }
        public string siURL { get; set; }
        public string sid { get; set; }
        public int includeCCs { get; set; }
        public string dueDate { get; set; }
        public string sinpt { get; set; }
        public string siURLt { get; set; }
        public string sidt { get; set; }
        public string pgp { get; set; }
        public string cc { get; set; }
        public string dm { get; set; }
        public string pm { get; set; }
        public string cm { get; set; }
        public string ne { get; set; }
        public string nc { get; set; }
        public string mo { get; set; }
        public string mt { get; set; }
        public string m1 { get; set; }
        public string m2 { get; set; }
        public string desc { get; set; }
        public string jc { get; set; }
        public string mj { get; set; }
    }

    public class jobBankJobsGroupsXref
    {
        public int j { get; set; }
        public int g { get; set; }
    }
    public class syncTable
    {
        public string SyncTable { get; set; }
        public int SyncId { get; set; }
        public int AccountId { get; set; }
        public string KeyValue { get; set; }
    }

    /// <summary>
    /// Carries the jobBankJobs member set plus jbjid. With no attributes, the property names are
    /// also the JSON keys.
    /// </summary>
    public class jobs
    {
        public int j { get; set; }
        public string n { get; set; }
        public string cn { get; set; }
        public int ci { get; set; }
        public string d { get; set; }
        public string dv { get; set; }
        public string l { get; set; }
        public string t { get; set; }
        public string c { get; set; }
        public string s { get; set; }
        public string p { get; set; }
        public string g { get; set; }
        public int m { get; set; }
        public string r { get; set; }
        public int i { get; set; }
        public string u { get; set; }
        public int o { get; set; }
        public string pe { get; set; }
        public int oj { get; set; }
        public string dd { get; set; }
        public string scl { get; set; }
        public string sinp { get; set; }
        public string siURL { get; set; }
        public string sid { get; set; }
        public int includeCCs { get; set; }
        public string dueDate { get; set; }
        public string sinpt { get; set; }
        public string siURLt { get; set; }
        public string sidt { get; set; }
        public string pgp { get; set; }
        public int jbjid { get; set; }
    }



    /// <summary>
    /// All members are strings, including j, so any numeric value arrives as text and must be
    /// parsed before use as a number.
    /// </summary>
    public class wsJobs
    {
        public string j { get; set; }
        public string n { get; set; }
        public string c { get; set; }
        public string d { get; set; }
        public string dd { get; set; }
        public string desc { get; set; }
        public string l { get; set; }
        public string t { get; set; }
        public string jc { get; set; }
        public string cu { get; set; }
        public string s { get; set; }
        public string p { get; set; }
        public string g { get; set; }
        public string dv { get; set; }
        public string e { get; set; }
        public string f { get; set; }
        public string rt { get; set; }
        public string m { get; set; }
        public string mo { get; set; }
        public string cc { get; set; }
        public string dm { get; set; }
        public string pm { get; set; }
        public string cm { get; set; }
        public string ne { get; set; }
        public string nc { get; set; }
        public string m1 { get; set; }
        public string m2 { get; set; }
        public string pe { get; set; }
        public string mj { get; set; }
        public string ss { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public string sa { get; set; }
        public string scl { get; set; }
        public string sinp { get; set; }
        public string siURL { get; set; }
        public string sid { get; set; }
        public string pgp { get; set; }
        public string wx { get; set; }
        public string joborigid { get; set; }
    }

    /// <summary>
    /// sqlite-net maps this class to the table jobs. Several properties use a column name that
    /// differs from their JSON key, so a stored row and a JSON object do not share key names. For
    /// example, comp is column cn but JSON key c, jobMode is column i but key m, and customerId is
    /// column ci but key cu.
    /// </summary>
    [Table("jobs")]
    public class job
    {
        [Column("j"), JsonProperty(PropertyName = "j")]
        public string jobid { get; set; }

        [Column("n"), JsonProperty(PropertyName = "n")]
        public string jobname { get; set; }

        [Column("pn"), JsonProperty(PropertyName = "pn")]
        public string planName { get; set; }

        [Column("pnvm"), JsonProperty(PropertyName = "pnvm")]
        public string planNameValMsg { get; set; }

        [Column("cn"), JsonProperty(PropertyName = "c")]
        public string comp { get; set; }

        [Column("l"), JsonProperty(PropertyName = "l")]
        public string loc { get; set; }

        [Column("i"), JsonProperty(PropertyName = "m")]
        public string jobMode { get; set; }
        
        [Column("t"), JsonProperty(PropertyName = "t")]
        public string jobType { get; set; }

        [Column("pe"), JsonProperty(PropertyName = "pe")]
        public string perpetual { get; set; }

        /// <summary>
        /// dueDate is column dd but JSON key d; it is distinct from the computed DueDate below,
        /// which differs only by case.
        /// </summary>
        [Column("dd"), JsonProperty(PropertyName = "d")]
        public string dueDate { get; set; }

        [Column("ci"), JsonProperty(PropertyName = "cu")]
        public string customerId { get; set; }

        /// <summary>
        /// The JSON key is the full name joborigid while the column is oj, so renaming either side
        /// changes only that one channel.
        /// </summary>
        [Column("oj"), JsonProperty(PropertyName = "joborigid")]
        public string joborigid { get; set; }

        /// <summary>
        /// Only the JSON key is renamed here. With no Column attribute, sqlite-net uses the
        /// property name score as the column.
        /// </summary>
        [JsonProperty(PropertyName = "ss")]
        public string score { get; set; }

        /// <summary>
        /// lat through sa have no attributes, so both the column name and the JSON key equal the
        /// property name.
        /// </summary>
        public string lat { get; set; }

        public string lon { get; set; }

        public string wx { get; set; }

        public string sid { get; set; }

        public string scl { get; set; }

        /// <summary>
        /// f and sa drive StatusImage below. A null f counts as set there, because only the empty
        /// string fails the f != "" test.
        /// </summary>
        public string f { get; set; }

        public string sa { get; set; }

        /// <summary>
        /// These read-only properties have no setter and are recomputed on each read. Newtonsoft
        /// still writes public getter-only properties, so serializing a job also outputs ShowKey,
        /// DueDate, DueDateColor and StatusImage.
        /// </summary>
        public bool ShowKey
        {
            get { return GetJobStat(); }
        }
        
        public string DueDate
        {
            get { return GetDueDate(); }
        }
        /// <summary>
        /// For jobType "5" returns the fixed text Start New instead of a date. Any other jobType,
        /// including null, returns dueDate unchanged, which may itself be null.
        /// </summary>
        private string GetDueDate()
        {

            if (jobType == "5")
            {
                return "Start New";
            }
            else
            {
                return dueDate;
            }
        }

        public string DueDateColor
        {
            get { return GetDueDateColor(); }
        }
        /// <summary>
        /// Pairs with GetDueDate: the colour is Green exactly when the Start New text is shown, and
        /// Black otherwise.
        /// </summary>
        private string GetDueDateColor()
        {

            if (jobType == "5")
            {
                return "Green";
            }
            else
            {
                return "Black";
            }
        }

        public string StatusImage
        {
            get { return GetStatusImage(); }
        }
        /// <summary>
        /// The checks run in order and the first match wins. Offline gives an empty string before
        /// jobType is looked at. Then type 5 gives white.png. A full user with f not "" gets
        /// yellowgreen.png when sa is Y, otherwise green.png. Otherwise sa Y gives yellow.png, and
        /// everything else gives white.png. Example: online, preference f stored as f, f = "3", sa
        /// = "N" yields green.png.
        /// </summary>
        private string GetStatusImage()
        {
            // A missing online key reads as online, so only the exact stored value offline blanks
            // the image.
            if (Preferences.Get("online", "online") == "offline")
            {
                return "";
            }
            if (jobType == "5")
            {
                return "white.png";
            }

            // This combined test must come before the f-only test below; in the other order
            // yellowgreen.png could never be returned.
            if (GetFullUser() && f != "" && sa == "Y")
            {
                return "yellowgreen.png";
            } 

            if (GetFullUser() && f != "")
            {
                return "green.png";
            }

            if (sa == "Y")
            {
                return "yellow.png";
            }
            
            return "white.png";

        }

        /// <summary>
        /// True only when the online preference is exactly online, or missing, and jobType is not
        /// "5". Any other stored value, such as "x", gives false here, whereas GetStatusImage
        /// blanks only on exactly offline.
        /// </summary>
        private bool GetJobStat()
        {
            if (Preferences.Get("online", "online") == "online" && jobType != "5")
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// A missing f key defaults to the empty string, so the user counts as full only when the
        /// stored value is exactly f.
        /// </summary>
        private bool GetFullUser()
        {
            if (Preferences.Get("f", "") == "f")
            {
                return true;
            }

            return false;
        }
    }


    /// <summary>
    /// Each JsonProperty key equals its property name, which pins the serialized key so that
    /// renaming the property leaves the JSON unchanged. All values are strings, so numeric ids must
    /// be turned into text before assignment.
    /// </summary>
    public class UpdateJob
    {
        [JsonProperty(PropertyName = "n")]
        public string n { get; set; }
        [JsonProperty(PropertyName = "d")]
        public string d { get; set; }
        [JsonProperty(PropertyName = "l")]
        public string l { get; set; }
        [JsonProperty(PropertyName = "jt")]
        public string jt { get; set; }
        [JsonProperty(PropertyName = "c")]
        public string c { get; set; }
        [JsonProperty(PropertyName = "cu")]
        public string cu { get; set; }
        [JsonProperty(PropertyName = "s")]
        public string s { get; set; }
        [JsonProperty(PropertyName = "p")]
        public string p { get; set; }
        [JsonProperty(PropertyName = "g")]
        public string g { get; set; }
        [JsonProperty(PropertyName = "dv")]
        public string dv { get; set; }
        [JsonProperty(PropertyName = "m")]
        public string m { get; set; }
        [JsonProperty(PropertyName = "j")]
        public string j { get; set; }
        [JsonProperty(PropertyName = "u")]
        public string u { get; set; }
        [JsonProperty(PropertyName = "r")]
        public string r { get; set; }
        [JsonProperty(PropertyName = "i")]
        public string i { get; set; }
        [JsonProperty(PropertyName = "o")]
        public string o { get; set; }
        [JsonProperty(PropertyName = "dd")]
        public string dd { get; set; }
        [JsonProperty(PropertyName = "jbjid")]
        public string jbjid { get; set; }
        [JsonProperty(PropertyName = "ic")]
        public string ic { get; set; }
        [JsonProperty(PropertyName = "pgp")]
        public string pgp { get; set; }
    }

    /// <summary>
    /// Follows the same pinned-key, all-string pattern as UpdateJob.
    /// </summary>
    public class UpdateJobComments
    {
        [JsonProperty(PropertyName = "c")]
        public string c { get; set; }
        [JsonProperty(PropertyName = "dm")]
        public string dm { get; set; }
        [JsonProperty(PropertyName = "pm")]
        public string pm { get; set; }
        [JsonProperty(PropertyName = "cm")]
        public string cm { get; set; }
        [JsonProperty(PropertyName = "ne")]
        public string ne { get; set; }
        [JsonProperty(PropertyName = "nc")]
        public string nc { get; set; }
        [JsonProperty(PropertyName = "m")]
        public string m { get; set; }
        [JsonProperty(PropertyName = "mm")]
        public string mm { get; set; }
    }

    public class jobsummary
    {
        public string s { get; set; }
    }

    public class jobcomments
    {
        public int j { get; set; }
        public string cc { get; set; }
        public string dm { get; set; }
        public string pm { get; set; }
        public string cm { get; set; }
        public int ne { get; set; }
        public int nc { get; set; }
        public string mo { get; set; }
        public string mt { get; set; }
    }



    /// <summary>
    /// The two computed properties are recalculated on every read, and the class raises no change
    /// notification. A binding therefore shows a new image or colour only when it reads the
    /// property again.
    /// </summary>
    public class jobcat
    {
        public int mj { get; set; }
        public int jc { get; set; }
        public string n { get; set; }
        public string r { get; set; }
        public int j { get; set; }
        public int c { get; set; }
        public string m { get; set; }
        public string i { get; set; }
        public int t { get; set; }

        public string CatSatusImg
        {
            get { return GetCatStatus(i); }
        }
        /// <summary>
        /// Maps the status in i case-sensitively. N, P, G and E each pick their own image; null,
        /// lowercase letters or any other value fall back to the N image.
        /// </summary>
        private string GetCatStatus(string status)
        {
            if (status == "N")
            {
                return "catchkbox_n.jpeg";
            }
            if (status == "P")
            {
                return "catchkbox_p.jpeg";
            }
            if (status == "G")
            {
                return "catchkbox_g.jpeg";
            }
            if (status == "E")
            {
                return "catchkbox_e.jpeg";
            }
            return "catchkbox_n.jpeg";
        }

        public string BackgroundColor
        {
            get { return GetBackgroundColor(j, c); }
        }
        /// <summary>
        /// Builds a key from j, a tilde, then c, and compares it with the stored SelectedCatId; for
        /// example, j = 12 and c = 3 give "12~3". With no stored value, the default "0~0" matches a
        /// row whose j and c are both 0, which then shows Silver.
        /// </summary>
        private string GetBackgroundColor(int j, int c)
        {
            // The tilde keeps pairs apart: without it, j = 1, c = 23 and j = 12, c = 3 would both
            // give 123.
            if (Preferences.Get("SelectedCatId", "0~0") == j.ToString() + "~" + c.ToString())
            {
                return "Silver";
            }
            else
            {
                return "White";
            }
        }
    }

    /// <summary>
    /// Has the same scalar members as jobcat plus subCats, but none of its computed properties. The
    /// subCats items are the all-string wsJobsubcat, not jobsubcat.
    /// </summary>
    public class jobcatDownload
    {
        public int mj { get; set; }
        public int jc { get; set; }
        public string n { get; set; }
        public string r { get; set; }
        public int j { get; set; }
        public int c { get; set; }
        public string m { get; set; }
        public string i { get; set; }
        public int t { get; set; }
        public List<wsJobsubcat> subCats { get; set; }
    }



    /// <summary>
    /// Member names match wsJobsubcat one for one. Here mj, s, c, j, jc, p, f, op, of, m, t, ip, ii
    /// and im are int, while wsJobsubcat holds every member as a string.
    /// </summary>
    public class jobsubcat
    {
        public int mj { get; set; }
        public int s { get; set; }
        public int c { get; set; }
        public string n { get; set; }
        public string i { get; set; }
        public string pi { get; set; }
        public int j { get; set; }
        public int jc { get; set; }
        public string yb { get; set; }
        public string nb { get; set; }
        public int p { get; set; }
        public int f { get; set; }
        public int op { get; set; }
        public int of { get; set; }
        public int m { get; set; }
        public int t { get; set; }
        public string u { get; set; }
        public string hp { get; set; }
        public string ic { get; set; }
        public string iv { get; set; }
        public int ip { get; set; }
        public string scl { get; set; }
        public string udfOne { get; set; }
        public string udfTwo { get; set; }
        public int ii { get; set; }
        public int im { get; set; }
    }

    /// <summary>
    /// Turning one into a jobsubcat means parsing fourteen members to int. int.Parse throws on
    /// empty or non-numeric text, so those values need checking first.
    /// </summary>
    public class wsJobsubcat
    {
        public string mj { get; set; }
        public string s { get; set; }
        public string c { get; set; }
        public string n { get; set; }
        public string i { get; set; }
        public string pi { get; set; }
        public string j { get; set; }
        public string jc { get; set; }
        public string yb { get; set; }
        public string nb { get; set; }
        public string p { get; set; }
        public string f { get; set; }
        public string op { get; set; }
        public string of { get; set; }
        public string m { get; set; }
        public string t { get; set; }
        public string u { get; set; }
        public string hp { get; set; }
        public string ic { get; set; }
        public string iv { get; set; }
        public string ip { get; set; }
        public string scl { get; set; }
        public string udfOne { get; set; }
        public string udfTwo { get; set; }
        public string ii { get; set; }
        public string im { get; set; }
    }
}
