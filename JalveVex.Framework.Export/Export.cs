using System.IO;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using JalveVex.Framework.Drawing;

namespace JalveVex.Framework.Export
{
    //Proof-Of-Concept class
    public class BitArrayList
    {
        /// <summary>
        /// Each entry is one bit group; later groups end up in lower bit positions of the merged
        /// array.
        /// </summary>
        private System.Collections.ArrayList list;

        public BitArrayList()
        {
            this.list = new System.Collections.ArrayList( 8 );
        }

        public BitArrayList( int capacity )
        {
            this.list = new System.Collections.ArrayList( capacity );
        }

        public System.Collections.BitArray this[ int i ]
        {
            get
            {
                return (System.Collections.BitArray)list[ i ];
            }
        }

        /// <summary>
        /// values[0] lands on the highest index, so the group reads most significant bit first.
        /// </summary>
        public void Add( params bool[] values )
        {
            int valuesLength = values.Length;
            System.Collections.BitArray ba = new System.Collections.BitArray( valuesLength );
            for ( int i = 0; i < valuesLength; i++ )
            {
                ba.Set( valuesLength - i - 1, values[ i ] );
            }
            list.Add( ba );
        }

        public void Add( System.Collections.BitArray value )
        {
            list.Add( value );
        }

        /// <summary>
        /// The first group added takes the highest positions; for example groups of 3 then 2 bits
        /// put the first at 2..4 and the second at 0..1.
        /// </summary>
        public System.Collections.BitArray Merge()
        {
            int length = 0;
            int i;

            for ( i = 0; i < list.Count; i++ )
            {
                length += ( (System.Collections.BitArray)list[ i ] ).Length;
            }

            System.Collections.BitArray result = new System.Collections.BitArray( length, false );

            for ( int k = 0; k < list.Count; k++ )
            {
                System.Collections.BitArray current = (System.Collections.BitArray)list[ k ];
                length -= current.Length;
                for ( int j = 0; j < current.Length; j++ )
                {
                    result.Set( length + j, current.Get( j ) );
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Every exports class inherits this base class.
    /// With usage of the callback functions, uniform export
    /// can be performed within the DrawingCanvas class.
    /// </summary>
    public abstract class Export
    {
        public abstract void Flush();

        //you can specify any options for the exports in the form of 
        //UserControl - instance of which is returned by this function
        public abstract UserControl GetOptionsDialog();

        //this is for user to specify what file type does current export work with
        public abstract string Filter { get; }

        //get the stream to export drawing (this has to be abstract to provide 
        //the export drawing within any session, uncompatible with GDIPlus, GDI or
        //Directx
        public abstract GraphicStream GetGraphicStream( Stream stream, Vector size );

    }
}
