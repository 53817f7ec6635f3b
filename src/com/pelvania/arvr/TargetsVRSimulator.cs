namespace com.pelvania.arvr
{
    /// <summary>
    /// A target of a VR page (Elements/TargetVR). No camera tracks it, so Show makes it seen where
    /// it stands, which shows its FarClose; InteractionHandler then reads it through
    /// easyar.TargetController like a tracked image target.
    /// </summary>
    public class TargetsVRSimulator : easyar.TargetController
    {
        public void Show()
        {
            See();
        }
    }
}
