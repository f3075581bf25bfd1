namespace GARTARO.ImageSdk
{
   /// <summary>
   /// A tone curve object
   /// </summary>
   public class Curve
   {
      internal double[] _x;
      internal double[] _y;

      /// <summary>
      /// Construct a curve object with numPoint number of points.
      /// </summary>
      /// <param name="numPoint">Number of points on the tone curve</param>
      public Curve(int numPoint)
      {
         _x = new double[numPoint];
         _y = new double[numPoint];
      }

      /// <summary>
      /// Get a reference to the array containing the tone curve's x values
      /// </summary>
      public double[] X()
      {
         return _x;
      }

      /// <summary>
      /// Get a reference to the array containing the tone curve's y values
      /// </summary>
      public double[] Y()
      {
         return _y;
      }
   }
}
