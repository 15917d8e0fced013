/*
 * Holds two weather record shapes as plain strings, so temperatures, wind and pressure carry no
 * numeric type or unit check and must be parsed wherever they are used. In jobwx, each wx-prefixed
 * field has a savedwx-prefixed counterpart, letting one object carry two parallel readings.
 * jobSaveWx is a flatter shape with different names, so moving data between the two needs
 * field-by-field mapping.
 */
namespace SafetyInspection.Models
{
    public class jobwx
    {
        public string c { get; set; }
        public string s { get; set; }
        public string wxtime { get; set; }
        public string wxdesc { get; set; }
        public string wxicon { get; set; }
        public string wxtemp { get; set; }
        public string wxwindspeed { get; set; }
        public string wxwindgust { get; set; }
        public string wxwinddir { get; set; }
        public string wxbarometer { get; set; }
        public string wxpressure { get; set; }
        public string wxhumidity { get; set; }
        public string wxdewpoint { get; set; }
        public string wxheatindex { get; set; }
        public string wxwindchill { get; set; }

        /// <summary>
        /// sone, stwo and sthree line up with stationone, stationtwo and stationthree in jobSaveWx
        /// by name only; nothing here links them.
        /// </summary>
        public string sone { get; set; }
        public string stwo { get; set; }
        public string sthree { get; set; }

        /// <summary>
        /// savedwxcity and savedwxstate have no wx-prefixed partner, unlike the thirteen savedwx
        /// fields that mirror wxtime through wxwindchill.
        /// </summary>
        public string saveddatetime { get; set; }
        public string savedwxcity { get; set; }
        public string savedwxstate { get; set; }
        public string savedwxtime { get; set; }
        public string savedwxdesc { get; set; }
        public string savedwxicon { get; set; }
        public string savedwxtemp { get; set; }
        public string savedwxwindspeed { get; set; }
        public string savedwxwindgust { get; set; }
        public string savedwxwinddir { get; set; }
        public string savedwxbarometer { get; set; }
        public string savedwxpressure { get; set; }
        public string savedwxhumidity { get; set; }
        public string savedwxdewpoint { get; set; }
        public string savedwxheatindex { get; set; }
        public string savedwxwindchill { get; set; }
    }

    /// <summary>
    /// Compared with jobwx, this shape adds lat and lon, has no dewpoint, pressure or barometer,
    /// and holds wind as one field instead of separate speed and direction.
    /// </summary>
    public class jobSaveWx
    {
        public string city { get; set; }
        public string state { get; set; }
        public string timestamp { get; set; }
        public string saveddatetime { get; set; }
        public string desc { get; set; }
        public string icon { get; set; }
        public string temp { get; set; }
        public string windchill { get; set; }
        public string heatindex { get; set; }
        public string humidity { get; set; }
        public string stationone { get; set; }
        public string stationtwo { get; set; }
        public string stationthree { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        /// <summary>
        /// A single wind string, so copying from jobwx means choosing or combining wxwindspeed and
        /// wxwinddir.
        /// </summary>
        public string wind { get; set; }
        public string windgust { get; set; }
    }
}
