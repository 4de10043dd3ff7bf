namespace Ralleza.Windows.Enums
{
    /// <summary>
    /// Company idle-time rule, stored by name in Settings.json. Allowed lets the user choose;
    /// each AfterNminutes value removes idle time after N minutes.
    /// </summary>
    public enum IdleTimePermitionType
    {
        Allowed,
        After3minutes,
        After5minutes,
        After10minutes,
        After15minutes,
        After20minutes,
        After30minutes,
        After40minutes,
        After50minutes,
        After60minutes
    }

    public static class IdleTimePermitionTypeExtensions
    {
        /// <summary>
        /// Minutes of a locked permission; Allowed and no permission give 0.
        /// </summary>
        public static int ToMinutes(this IdleTimePermitionType? permission)
        {
            switch (permission)
            {
                case IdleTimePermitionType.After3minutes: return 3;
                case IdleTimePermitionType.After5minutes: return 5;
                case IdleTimePermitionType.After10minutes: return 10;
                case IdleTimePermitionType.After15minutes: return 15;
                case IdleTimePermitionType.After20minutes: return 20;
                case IdleTimePermitionType.After30minutes: return 30;
                case IdleTimePermitionType.After40minutes: return 40;
                case IdleTimePermitionType.After50minutes: return 50;
                case IdleTimePermitionType.After60minutes: return 60;
                default: return 0;
            }
        }
    }
}
