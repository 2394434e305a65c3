/*
 * Holds a datum's definition text and the id of the ellipsoid it uses, as the datum table stores
 * them, plus a plain record with one field per value type.
 */
using System;


namespace DalreNia.CalteTo.Core
{
    

    //从pj_datum.c结构体转换来
    internal class ProjectionDatums
    {
        internal string definition;
        internal string ellipseId; //形状参数字符串

        internal ProjectionDatums(string id, string defn, string ellipse_id)
        {
            definition = defn;
            ellipseId = ellipse_id;
        }
    }

    //从pj_param.c中的结构体union parmvalue转换来
    internal class ParaValue
    {
        internal bool t;
        internal double f;
        internal int i;
        internal string s;
    }
}
