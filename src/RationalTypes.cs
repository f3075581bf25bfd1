namespace GARTARO.ImageSdk
{
   /// <summary>
   /// Unsigned rational number type with a numerator and denominator 
   /// </summary>
   public struct URational
   {
      /// <summary>
      /// The numerator
      /// </summary>
      public uint nom;
      /// <summary>
      /// The denominator
      /// </summary>
      public uint denom;
      /// <summary>
      /// Construct an unsigned rational number
      /// </summary>
      /// <param name="n">Numerator</param>
      /// <param name="d">Denominator</param>
      public URational(uint n, uint d)
      {
         nom = n;
         denom = d;
      }
   }
   /// <summary>
   /// Signed rational number type with a numerator and denominator 
   /// </summary>
   public struct SRational
   {
      /// <summary>
      /// The numerator
      /// </summary>
      public int nom;
      /// <summary>
      /// The denominator
      /// </summary>
      public int denom;
      /// <summary>
      /// Construct a signed rational number
      /// </summary>
      /// <param name="n">Numerator</param>
      /// <param name="d">Denominator</param>
      public SRational(int n, int d)
      {
         nom = n;
         denom = d;
      }

   }
}
