using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Converts between the coordinate system data is stored in (internal) and the one it is shown
    /// in (external). A projection must be opened before it converts. Subclasses supply the
    /// conversion of coordinate arrays; points that fail among several come back as infinity.
    /// </summary>
    [Serializable]
    public abstract partial class Projection
    {
        // A deserialized projection starts closed, since its native or managed state is not kept.
        [NonSerialized]
        private bool isOpen;

        protected Projection()
        {
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public void Open()
        {
            if (!isOpen)
            {
                OpenCore();
                isOpen = true;
            }
        }

        public void Close()
        {
            if (isOpen)
            {
                CloseCore();
                isOpen = false;
            }
        }

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        /// <summary>
        /// The unit of the internal system; it needs no Open.
        /// </summary>
        public GeographyUnit GetInternalGeographyUnit()
        {
            return GetInternalGeographyUnitCore();
        }

        protected abstract GeographyUnit GetInternalGeographyUnitCore();

        /// <summary>
        /// Converts the coordinates in place from the internal to the external system.
        /// </summary>
        protected abstract void ConvertToExternalProjectionCore(double[] x, double[] y);

        /// <summary>
        /// Converts the coordinates in place from the external to the internal system.
        /// </summary>
        protected abstract void ConvertToInternalProjectionCore(double[] x, double[] y);

        private void CheckIsOpen()
        {
            if (!isOpen)
            {
                throw new InvalidOperationException(ExceptionDescription.ProjectionIsNotOpen);
            }
        }

        private void Convert(double[] x, double[] y, bool toExternal)
        {
            CheckIsOpen();
            if (toExternal) ConvertToExternalProjectionCore(x, y);
            else ConvertToInternalProjectionCore(x, y);
        }
    }
}
