/*
 * Two routing sub-tabs: Sources is 0 and Destinations is 1.
 */
namespace ObvaVo.UI.Switch
{
    public enum ERoutingSubTabs : int
    {
        Sources = 0,
        Destinations = 1,
    }
}
