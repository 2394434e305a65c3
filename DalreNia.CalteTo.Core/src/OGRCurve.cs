using System.Data.SqlTypes;
using DalreNia.CalteTo.Core;
#if MapSuitCoreOrignial
#else
namespace DalreNia.CalteTo.Core
{
    internal abstract class OGRCurve : OGRGeometry
    {
        public OGRCurve()
        {

        }

        public virtual int get_IsClosed()
        {
            OGRPoint ogrPoint1 = new OGRPoint();
            OGRPoint ogrPoint2 = new OGRPoint();

            StartPoint(ogrPoint1);
            EndPoint(ogrPoint2);

            if (ogrPoint1.getX() == ogrPoint2.getX() && ogrPoint1.getY() == ogrPoint2.getY())
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }

        public abstract void StartPoint(OGRPoint ogrPoint);

        public abstract void EndPoint(OGRPoint ogrPoint);
    }

}
#endif
