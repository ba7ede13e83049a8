/*
 * Holds a named set of horizontal and vertical shrink and zoom integers. ToString returns only the
 * name, so anything that formats a preset as text shows just that name.
 */
using FreescaleHelper;

namespace ObvaVo.VLCP
{
    /// <summary>
    /// Named preset of shrink and zoom ratios
    /// </summary>
    public class ModeRatioPreset
    {
        public string Name;
        public int HShrink;
        public int VShrink;
        public int HZoom;
        public int VZoom;

        public ModeRatioPreset(string name, int hS, int vS, int hZ, int vZ)
        {
            this.Name = name;
            this.HShrink = hS;
            this.VShrink = vS;
            this.HZoom = hZ;
            this.VZoom = vZ;
        }

        public override string ToString()
        {
            return (this.Name);
        }
    }
}
