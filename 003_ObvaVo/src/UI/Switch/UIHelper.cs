namespace ObvaVo.UI
{
    public static class UIHelper
    {
        /// <summary>
        /// Background colours offered for switch zones (names that ColorConverter reads).
        /// </summary>
        public static readonly string[] ColorsList = new string[]
        {
            "LightBlue", "LightGreen", "LightPink", "LightSalmon", "LightSkyBlue", "LightYellow",
            "Khaki", "Lavender", "PaleGreen", "PaleTurquoise", "Plum", "Wheat",
        };
    }
}
