using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MELVANIA
{
    /// <summary>
    /// Represents a mesh entry on a mesh.
    /// </summary>
    public class MeshEntry
    {
        /// <summary>
        /// Parameterless so the entry can be built by XmlSerializer; FlowDirection starts at 0,
        /// which is neither 1 nor -1, until it is set.
        /// </summary>
        public MeshEntry()
        {
        }

        /// <summary>
        /// The index of an airway involved in a mesh.
        /// </summary>
        public int AirwayIndex;       

        /// <summary>
        /// 1 it the favoured flow direction, -1 if it is the reverse
        /// </summary>
        public int FlowDirection;
    }

    /// <summary>
    /// This class represents a mesh in the mine network.  It is used when
    /// Hardy-Cross loops are analysed.
    /// </summary>
    public class Mesh : IDisposable
    {
        /// <summary>
        /// MeshListCount is kept separately from MeshList.Count, so callers that add entries must
        /// keep the two in step.
        /// </summary>
        public Mesh()
        {
            MeshList = new List<MeshEntry>();
            Number = 0;
            MeshListCount = 0;
            // Starts at zero so that pressure can be summed over the mesh's airways.
            AccumulatedNVP = 0F;
        }

        /// <summary>
        /// Number of the mesh.
        /// </summary>
        public int Number;

        /// <summary>
        /// List of airways on a mesh
        /// </summary>
        public List<MeshEntry> MeshList;

        /// <summary>
        /// Number of airways on the MeshList
        /// </summary>
        public int MeshListCount;

        /// <summary>
        /// Accumulated natual ventilation pressure
        /// </summary>
        public double AccumulatedNVP;

        #region Dispose pattern

        /// <summary>
        /// Only the entry list is released; a disposed mesh keeps its number and NVP.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// The entries are not IDisposable, so clearing the list is all that happens.
        /// </summary>
        private void DisposeManagedResources()
        {
            // MeshList is public and may be set to null, so it is checked first.
            if (null != MeshList)
            {
                MeshList.Clear();
                if (null != (MeshList as IDisposable))
                    ((IDisposable)MeshList).Dispose();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Can be repeated safely, as clearing an empty list changes nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion
    }
}
