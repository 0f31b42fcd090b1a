// Stand-in for the Sensors library and its G-sensor device: the sensor lies face up until its
// Orientation is set, which only a test's own call does; setting it raises OrientationChanged.
namespace Sensors
{
    public enum ScreenOrientation
    {
        FaceUp,
        Portrait,
        Landscape,
        ReverseLandscape
    }

    public delegate void OrientationChangedHandler(IGSensor sender);

    public interface IGSensor
    {
        ScreenOrientation Orientation { get; }
        event OrientationChangedHandler OrientationChanged;
    }

    public class GSensor : IGSensor
    {
        private ScreenOrientation orientation = ScreenOrientation.FaceUp;

        public event OrientationChangedHandler OrientationChanged;

        public ScreenOrientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                if (OrientationChanged != null)
                {
                    OrientationChanged(this);
                }
            }
        }
    }

    public static class GSensorFactory
    {
        public static IGSensor CreateGSensor()
        {
            return new GSensor();
        }
    }
}
