namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Node of a coordinate-system tree; a leaf holds a value, and an inner node holds a keyword
    /// with its children.
    /// </summary>
    class OGR_SRSNode
    {
        public OGR_SRSNode(string pszValueIn)
        {
            pszValue = pszValueIn;
            nChildren = 0;
            papoChildNodes = null;
            poParent = null;
        }


        /// <summary>
        /// This method determines if a node requires quoting when written
        /// out or not.
        /// 
        /// If this is not a leaf, then it does not require quotes.  If this is a leaf it does not
        /// if it is all numeric.  Otherwise quotes are required.
        /// </summary>
        /// <returns></returns>
        private int NeedsQuoting()
        {
            // Inner nodes are written as bare keywords.
            if (GetChildCount() != 0)
                return 0;

            // Values under AUTHORITY are always quoted, even when they are numeric.
            if (poParent != null && OGRPublicFun.EQUAL(poParent.GetValue(), "AUTHORITY"))
                return 1;

            // Only the first child of AXIS is quoted; later children are written bare.
            if (poParent != null && OGRPublicFun.EQUAL(poParent.GetValue(), "AXIS") && (this != poParent.GetChild(0)))
                return 0;

            // A leaf made only of digits, '.', '-', '+', 'e' or 'E' is written without quotes, so
            // "6378137" stays bare while "WGS 84" is quoted.
            for (int i = 0; pszValue != null && i < pszValue.Length && pszValue[i] != '\0'; i++)
            {
                if ((pszValue[i] < '0' || pszValue[i] > '9') &&
                    pszValue[i] != '.' && pszValue[i] != '-' && pszValue[i] != '+' &&
                    pszValue[i] != 'e' && pszValue[i] != 'E')
                    return 1;
            }

            return 0;
        }

        public OGR_SRSNode[] PapoChildNodes
        {
            get { return papoChildNodes; }
            set { papoChildNodes = value; }
        }


        /// <summary>
        /// Get child count.
        /// </summary>
        /// <returns></returns>
        public int GetChildCount()
        {
            return nChildren;
        }

        /// <summary>
        /// Fetch a child node.
        /// </summary>
        /// <param name="iChild">the index of the child, between 0 and GetChildCount()-1.</param>
        /// <returns></returns>
        public OGR_SRSNode GetChild(int iChild)
        {
            // Out-of-range indexes return null instead of throwing.
            if (iChild < 0 || iChild >= nChildren)
            {
                return null;
            }

            return papoChildNodes[iChild];
        }

        /// <summary>
        /// Find named node.
        /// 
        /// This method does a pre-order traversal of the node tree searching for
        /// a child (or grandchild)  with the desired value.
        ///
        /// The SRS/Value names for the named nodes are kinds of peculiar.  They seem
        /// to apply more to the thing they are a child of.  So for instance in a
        /// coordinate system definition the SRS/value is just used to assign the overall
        /// id for the COORDINATE_SYSTEM but the PARAMETER/value fields are the ones
        /// with actual values of interest.  This sounds like API lingo, not real SRS lingo!
        /// </summary>
        /// <param name="pszName"></param>
        /// <returns></returns>
        public OGR_SRSNode GetNode(string pszName)
        {
            // Check this node.
            if (nChildren > 0 && OGRPublicFun.EQUAL(pszName, pszValue))
            {
                // We need to check that the name is really good,
                return this;
            }

            int iChild = 0;
            // Direct children are checked before any grandchild, so the shallower match wins over
            // the first one in pre-order.
            for (; iChild < nChildren; iChild++)
            {
                // We need to check that the name is really good.
                if (OGRPublicFun.EQUAL(papoChildNodes[iChild].pszValue, pszName) &&
                    papoChildNodes[iChild].nChildren > 0)
                {
                    return papoChildNodes[iChild];
                }
            }

            //Check the children's children
            iChild = 0;
            for (; iChild < nChildren; iChild++)
            {
                OGR_SRSNode poGrandchild = papoChildNodes[iChild].GetNode(pszName);

                if (poGrandchild != null)
                {
                    return poGrandchild;
                }
            }

            return null;
        }

        public void InsertChild(OGR_SRSNode poNew, int iChild)
        {
            // Indexes beyond the end append; a negative index is not clamped.
            if (iChild > nChildren)
            {
                iChild = nChildren;
            }

            nChildren++;
            papoChildNodes = OGRPublicFun.CPLRealloc<OGR_SRSNode>(papoChildNodes, nChildren);

            // Shifts later children one slot to the right to open a gap at iChild.
            OGRPublicFun.memmove<OGR_SRSNode>(papoChildNodes, iChild + 1, papoChildNodes, iChild, (nChildren - iChild - 1));
            papoChildNodes[iChild] = poNew;

            // The parent link is what NeedsQuoting reads, so inserted nodes must go through this
            // method.
            poNew.poParent = this;
        }

        public void AddChild(OGR_SRSNode poNew)
        {
            InsertChild(poNew, nChildren);
        }


        /// <summary>
        /// Search for named child.
        /// </summary>
        /// <param name="pszValue">the value to search for.  This should be a fragment of the SRS wkt including required delemiters.  For instance "PRIMEM" or "Rectangular".</param>
        /// <returns>the child property index or -1 on failure.</returns>
        public int FindChild(string pszValue)
        {
            for (int i = 0; i < nChildren; i++)
            {
                if (OGRPublicFun.EQUAL(papoChildNodes[i].pszValue, pszValue))
                {
                    return i;
                }
            }

            return -1;
        }

        public void DestroyChild(int iChild)
        {
            if (iChild < 0 || iChild >= nChildren)
                return;

            // Shifts later children left; the last array slot keeps a stale reference that
            // nChildren excludes.
            while (iChild < nChildren - 1)
            {
                papoChildNodes[iChild] = papoChildNodes[iChild + 1];
                iChild++;
            }
            nChildren--;
        }


        /// <summary>
        /// Fetch the node value.
        /// </summary>
        /// <returns></returns>
        public string GetValue()
        {
            // A null value is read as "0.0".
            if (null == pszValue)
            {
                return "0.0";
            }

            return pszValue;
        }


        /// <summary>
        /// Set the node value.
        /// </summary>
        /// <param name="pszNewValue">the new node name.</param>
        public void SetValue(string pszNewValue)
        {
            pszValue = null;
            pszValue = pszNewValue;
        }



        /// <summary>
        /// Make a clone of a WKT node.
        /// </summary>
        /// <returns>a new copy of the node and all its children.</returns>
        public OGR_SRSNode Clone()
        {
            // Deep copy: every child is cloned and re-parented to the clone.
            OGR_SRSNode poClone;

            //Translate this node
            poClone = new OGR_SRSNode(pszValue);

            //Translate all the children
            for (int iChild = 0; iChild < nChildren; iChild++)
            {
                poClone.AddChild(papoChildNodes[iChild].Clone());
            }

            return poClone;
        }
        private string pszValue;
        private OGR_SRSNode[] papoChildNodes;
        private OGR_SRSNode poParent;
        private int nChildren;

        /// <summary>
        /// Appends to ppszResult rather than replacing it, so the caller must pass null or an empty
        /// string.
        /// </summary>
        public OGRErr exportToWkt(ref string ppszResult)
        {
            string[] papszChildResult = null;
            int nLength = 0;

            if (null != pszValue)
            {
                nLength = pszValue.Length + 4;
            }

            // Children are exported first so NeedsQuoting and the brackets can be applied around
            // them.
            papszChildResult = new string[nChildren + 1];
            for (int iChild = 0; iChild < nChildren; iChild++)
            {
                papoChildNodes[iChild].exportToWkt(ref papszChildResult[iChild]);
                nLength += papszChildResult[iChild].Length + 1;
            }

            //Consolidate into single string.
            if (NeedsQuoting() != 0)
            {
                ppszResult += '\"';
                ppszResult += pszValue;
                ppszResult += '\"';
            }
            else
                ppszResult += pszValue;

            // Leaves are written without brackets; inner nodes come out as NAME[child,child].
            if (nChildren > 0)
                ppszResult += '[';

            for (int iChild = 0; iChild < nChildren; iChild++)
            {
                ppszResult += papszChildResult[iChild];
                if (iChild == nChildren - 1)
                    ppszResult += ']';
                else
                    ppszResult += ',';
            }

            papszChildResult = null;

            return OGRErr.OGRERR_NONE;
        }
    }
}
