/*
 * Holds one row of JSON-mapped string fields and turns them into display values (image file names,
 * color names and label text) for a bound view. Every derived getter recomputes from the stored
 * fields on each read; nothing is cached. Only the setters of i, p and f raise PropertyChanged,
 * and they pass a null name, which tells listeners that every property may have changed. That null
 * name is what makes bound getters such as YesSatusImg or SafeFontColor refresh after one of those
 * three fields is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui.Devices;

namespace SafetyInspection.Models
{
    public class subCatDisplay : INotifyPropertyChanged
    {
        //Json Properties
        public string s { get; set; }
        public string c { get; set; }
        public string n { get; set; }
        public string m { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so the status switches below fall to their
        /// default case until a value is assigned.
        /// </summary>
        string _i = "";
        public string i
        {
            get => _i;
            set
            {
                _i = value;
                // No name is passed, so the event carries null and bindings re-read every
                // property, including the computed images that depend on this value.
                OnPropertyChanged();
            }
        }
        public string pi { get; set; }
        public string j { get; set; }
        public string jc { get; set; }
        public string jcid { get; set; }
        public string yb { get; set; }
        public string nb { get; set; }

        /// <summary>
        /// Read with Int32.Parse by several getters, so the empty starting value must be replaced
        /// with integer text before any of those getters is read.
        /// </summary>
        string _p = "";
        public string p {
            get => _p;
            set
            {
                _p = value;
                OnPropertyChanged();
            }
        }

        string _f = "";
        public string f {
            get => _f;
            set
            {
                _f = value;
                OnPropertyChanged();
            }
        }
        public string pc { get; set; }
        public string fc { get; set; }
        public string opc { get; set; }
        public string ofc { get; set; }
        public string op { get; set; }
        public string of { get; set; }
        public string t { get; set; }
        public string u { get; set; }
        public string hp { get; set; }
        public string ic { get; set; }
        public string cc { get; set; }
        public string cm { get; set; }
        public string iv { get; set; }
        public string ip { get; set; }
        public string scl { get; set; }
        public string udfOne { get; set; }
        public string udfTwo { get; set; }
        public string ii { get; set; }
        public string im { get; set; }
        public string r { get; set; }
        public string rec { get; set; }
        /// <summary>
        /// A public field evaluated once per instance at construction, combining the current
        /// platform name with Variables.AppVer; later changes to either are not reflected.
        /// </summary>
        public string pf = DeviceInfo.Platform.ToString() + Variables.AppVer;

        /// <summary>
        /// Initialized to an empty list so callers can add to it without a null check.
        /// </summary>
        public List<Photo> Photos { get; set; } = new List<Photo>();

        public string backgroundColor { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //Property for iscontrol visibility
        public bool IsCheckMark
        {
            get
            {
                return GetIsCheckMark(this.m);
            }
        }

        //Property for iscontrol visibility
        public bool IsNumeric
        {
            get
            {
                return GetIsNumeric(this.m);
            }
        }
        //Property for Passed checkbox
        public string YesSatusImg
        {
            get
            {
                return GetYesStatus(this.i);
            }
        }

        //Property for Failed checkbox
        public string NoSatusImg
        {
            get
            {
                return GetNoStatus(this.i);
            }
        }

        //Property for MoreDetailsImg Button
        public string MoreDetailsImg
        {
            get
            {
                return GetMoreDetailsImg(this.i, this.p, this.f);
            }
        }

        //Property for Numeric input
        public string UnSafeMinusImg
        {
            get
            {
                return GetUnSafeMinusStatus(this.f);
            }
        }

        //Property for Numeric Input
        public string UnSafePlusImg
        {
            // Fixed image regardless of count; only the minus images change with the counts.
            get
            {
                return "btnadd.png";
            }
        }

        //Property for Numeric Input
        public string SafeMinusImg
        {
            // Uses the same rule as UnSafeMinusImg but on p: p "0" gives "btnsubg.png", p "4"
            // gives "btnsub.png".
            get
            {
                return GetSafePlusStatus(this.p);
            }
        }

        //Property for Numeric Input
        public string SafePlusImg
        {
            get
            {
                return "btnadd.png";
            }
        }

        //Property for Numeric Input
        public string UnSafeFontColor
        {
            get
            {
                return GetUnSafeFontColor(this.f);
            }
        }

        //Property for Numeric Input
        public string SafeFontColor
        {
            get
            {
                return GetSafeFontColor(this.p);
            }
        }

        //Property for Label
        public string name
        {
            get
            {
                return getName(this.n, this.ii);
            }
        }

        //Functions
        private string getName(string n, string ii)
        {
            // The prefix cut below assumes n is at least 16 characters long when ii has one
            // character, and at least 17 otherwise; a shorter n makes Substring throw. For
            // example, ii "3" drops the first 16 characters, and ii "12" drops the first 17.
            if (ii == "0")
            {
                return n;
            }
            else if (ii.Length == 1)
            {
                return n.Substring(16, (n.Length - 16));
            }

            return n.Substring(17, (n.Length - 17));
        }

        public string instance
        {
            get
            {
                return this.getInstance(this.ii);
            }
        }

        private string getInstance(string ii)
        {
            if (ii == "0")
            {
                return "";
            }
            else
            {
                // For example, ii "2" gives "New Instance (2)"; ii "0" gives an empty label.
                return "New Instance (" + ii + ")";
            }
        }

        bool GetIsCheckMark(string jobMode)
        {
            // Only the exact text "0" counts; any other value, including null, makes both
            // IsCheckMark and IsNumeric false.
            if (jobMode == "0")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        bool GetIsNumeric(string jobMode)
        {
            if (jobMode == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private string GetYesStatus(string status)
        {
            switch (status)
            {
                // Only "P" shows the green box; "F", null and anything else show the empty box.
                case "P":
                    return "greencheckbox.png";
                case "F":
                default:
                    return "emptycheckbox.png";
            }
        }

        private string GetNoStatus(string status)
        {
            switch (status)
            {
                // Mirrors GetYesStatus: only "F" shows the red box, so an unset status leaves both
                // boxes empty.
                case "P":
                    return "emptycheckbox.png";
                case "F":
                    return "redcheckbox.png";
                default:
                    return "emptycheckbox.png";
            }
        }

        private string GetMoreDetailsImg(string status, string passCount, string failCount)
        {
            // The || operators short-circuit, so when status is "P" or "F" neither count is
            // parsed; otherwise both must be integer text. For example, status "" with passCount
            // "0" and failCount "2" enables the button.
            if (status == "P" ||
                status == "F" ||
                Int32.Parse(passCount) > 0 ||
                Int32.Parse(failCount) > 0)
            {
                return "moredetailsenabled.png";
            }

            return "moredetailsdisabled.png";
        }

        private string GetUnSafeMinusStatus(string fail)
        {
            // A zero or negative count gives the grey variant; for example, fail "3" gives
            // "btnsub.png" and fail "0" gives "btnsubg.png".
            if (Int32.Parse(fail) > 0)
            {
                return "btnsub.png";
            }

            return "btnsubg.png";
        }

        private string GetSafePlusStatus(string pass)
        {
            if (Int32.Parse(pass) > 0)
            {
                return "btnsub.png";
            }

            return "btnsubg.png";
        }

        private string GetUnSafeFontColor(string fail)
        {
            // Returns a color name as text; for example, fail "1" gives "Red" and fail "0" gives
            // "Black".
            if (Int32.Parse(fail) > 0)
            {
                return "Red";
            }

            return "Black";
        }

        private string GetSafeFontColor(string pass)
        {
            // Any positive pass count gives "Green"; zero or a negative count stays "Black".
            if (Int32.Parse(pass) > 0)
            {
                return "Green";
            }

            return "Black";
        }
    }
}
