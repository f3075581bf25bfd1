/*
 * Provides managed copies of native geometry records: a 2D point with public coordinates, and a
 * lens-correction parameter set. The parameter set's twelve fields mirror a
 * CsC_GeometricCorrection record one to one. Values are copied in from a native record or from a
 * fresh native default, and CValue copies them out into a new native record.
 */
using static GARTARO.ImageSdk.CInterface.CFunctions;
using GARTARO.ImageSdk.GeneratedC;

namespace GARTARO.ImageSdk
{
    public class Point2D{
        public double x;
        public double y;
        public Point2D()
        {
            x = 0;
            y = 0;
        }
        public Point2D(double X,double Y)
        {
            this.x = X;
            this.y = Y;
        }
    
    }

    public class GeometricCorrection
    {
        public double xp;
        public double yp;
        public double k1;
        public double k2;
        public double k3;
        public double p1;
        public double p2;
        public double b1;
        public double b2;
        public double c;
        public double h;
        public int orientation;

        /// <summary>
        /// A field-for-field copy of plain numbers, so later changes on either side do not reach
        /// the other.
        /// </summary>
        internal GeometricCorrection(CsC_GeometricCorrection csC_GeometricCorrection)
        {
            this.xp = csC_GeometricCorrection.xp;
            this.yp = csC_GeometricCorrection.yp;
            this.k1 = csC_GeometricCorrection.k1;
            this.k2 = csC_GeometricCorrection.k2;
            this.k3 = csC_GeometricCorrection.k3;
            this.p1 = csC_GeometricCorrection.p1;
            this.p2 = csC_GeometricCorrection.p2;
            this.b1 = csC_GeometricCorrection.b1;
            this.b2 = csC_GeometricCorrection.b2;
            this.c = csC_GeometricCorrection.c;
            this.h = csC_GeometricCorrection.h;
            this.orientation = csC_GeometricCorrection.orientation;

        }

        /// <summary>
        /// Takes its starting values from a newly constructed native record, so the defaults are
        /// whatever that record's construction gives, not values stated here.
        /// </summary>
        public GeometricCorrection() 
        {
            CsC_GeometricCorrection csc_geometriccorrection = new CsC_GeometricCorrection();
            this.xp = csc_geometriccorrection.xp;
            this.yp = csc_geometriccorrection.yp;
            this.k1 = csc_geometriccorrection.k1;
            this.k2 = csc_geometriccorrection.k2;
            this.k3 = csc_geometriccorrection.k3;
            this.p1 = csc_geometriccorrection.p1;
            this.p2 = csc_geometriccorrection.p2;
            this.b1 = csc_geometriccorrection.b1;
            this.b2 = csc_geometriccorrection.b2;
            this.c = csc_geometriccorrection.c;
            this.h = csc_geometriccorrection.h;
            this.orientation = csc_geometriccorrection.orientation;
        }

        /// <summary>
        /// Builds a new native record on each call, so edits made to the managed fields after the
        /// call do not reach records already returned.
        /// </summary>
        internal CsC_GeometricCorrection CValue() 
        {
            var rtn = new CsC_GeometricCorrection()
            {
                xp = this.xp,
                yp = this.yp,
                k1 = this.k1,
                k2 = this.k2,
                k3 = this.k3,
                p1 = this.p1,
                p2 = this.p2,
                b1 = this.b1,
                b2 = this.b2,
                c = this.c,
                h = this.h,
                orientation = this.orientation
            };

            return rtn;
        }
    }
}
