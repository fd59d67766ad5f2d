namespace ServerLogic.Models
{
    public class Position
    {
        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Initializes a new instance of the Position class
        /// </summary>
        public Position()
        {
            // Float literals widen to double; the default position is the origin.
            X = 0.0f;
            Y = 0.0f;
        }

        public Position(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
