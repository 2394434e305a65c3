/*
 * Keeps a geometry collection that accepts only points and writes it out as MULTIPOINT well-known
 * text, with a 2.5D type when the coordinate dimension is 3. OGREnvelope holds a bounding
 * rectangle whose four bounds start at zero.
 */
namespace DalreNia.CalteTo.Core
{
    internal class OGRMultiPoint : OGRGeometryCollection
    {
        public OGRMultiPoint()
        {
        }

        public override string getGeometryName()
        {
            return "MULTIPOINT";
        }

        public override OGRwkbGeometryType getGeometryType()
        {
            return this.getCoordinateDimension() == 3 ? OGRwkbGeometryType.wkbMultiPoint25D : OGRwkbGeometryType.wkbMultiPoint;
        }

        /// <summary>
        /// Builds a new multipoint with the same spatial reference and passes each member, in
        /// order, to its addGeometry.
        /// </summary>
        public override OGRGeometry clone()
        {
            OGRMultiPoint ogrMultiPoint = new OGRMultiPoint();
            ogrMultiPoint.assignSpatialReference(this.getSpatialReference());
            for (int index = 0; index < this.getNumGeometries(); ++index)
            {
                ogrMultiPoint.addGeometry(this.getGeometryRef(index));
            }
            return ogrMultiPoint;
        }

        /// <summary>
        /// An empty collection gives "MULTIPOINT EMPTY"; otherwise each point's coordinates go
        /// after the name, separated by commas and closed with ")". Returns OGRERR_NONE in both
        /// cases.
        /// </summary>
        public override OGRErr exportToWkt(ref string ppszDstText)
        {
            // The starting size allows 20 characters per point plus 128; with 3 points that is
            // 188.
            int length = this.getNumGeometries() * 20 + 128;
            int offset = 0;
            OGRErr ogrErr;
            if (this.getNumGeometries() == 0)
            {
                ppszDstText = "MULTIPOINT EMPTY";
                ogrErr = OGRErr.OGRERR_NONE;
            }
            else
            {
                ppszDstText = this.getGeometryName() + " (";
                for (int index = 0; index < this.getNumGeometries(); ++index)
                {
                    // The cast relies on every member being a point, which addGeometryDirectly
                    // checks.
                    OGRPoint ogrGeometry = (OGRPoint)this.getGeometryRef(index);
                    if (index > 0)
                    {
                        OGRPublicFun.strcat(ref ppszDstText, offset, ",");
                    }
                    offset = OGRPublicFun.strlen(ref ppszDstText, offset);
                    // The buffer doubles once fewer than 100 characters are left past the current
                    // end. With 3 points, writing past offset 88 grows it from 188 to 376.
                    if (length < offset + 100)
                    {
                        length = length * 2;
                        ppszDstText = new string(OGRPublicFun.CPLRealloc<char>(ppszDstText.ToCharArray(), length));
                    }
                    string str = ppszDstText.Substring(offset);
                    OGRUtils.OGRMakeWktCoordinate(ref str, ogrGeometry.getX(), ogrGeometry.getY(), ogrGeometry.getZ(), ogrGeometry.getCoordinateDimension());
                    OGRPublicFun.strcat(ref ppszDstText, offset, str);
                }
                OGRPublicFun.strcat(ref ppszDstText, offset, ")");
                ogrErr = OGRErr.OGRERR_NONE;
            }
            return ogrErr;
        }

        public override OGRErr addGeometryDirectly(OGRGeometry poNewGeom)
        {
            OGRErr ogrErr;
            // Only wkbPoint and wkbPoint25D are accepted; any other type is refused with
            // OGRERR_UNSUPPORTED_GEOMETRY_TYPE and is not added.
            if (poNewGeom.getGeometryType() != OGRwkbGeometryType.wkbPoint && poNewGeom.getGeometryType() != OGRwkbGeometryType.wkbPoint25D)
            {
                ogrErr = OGRErr.OGRERR_UNSUPPORTED_GEOMETRY_TYPE;
            }
            else
            {
                ogrErr = base.addGeometryDirectly(poNewGeom);
            }
            return ogrErr;
        }
    }

    internal class OGREnvelope
    {
        public double MinX;
        public double MaxX;
        public double MinY;
        public double MaxY;

        /// <summary>
        /// The chained assignments set all four bounds to 0.0.
        /// </summary>
        public OGREnvelope()
        {
            double num1 = 0.0;
            this.MaxY = num1;
            double num2 = num1;
            this.MinY = num2;
            double num3 = num2;
            this.MaxX = num3;
            double num4 = num3;
            this.MinX = num4;
        }
    }
}
