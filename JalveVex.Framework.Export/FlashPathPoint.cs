using System;

namespace JalveVex.Framework.Export
{
	//single point of the flash path together with its type
	public struct FlashPathPoint
	{
		private FlashVector point;
		private FlashPointType type;

		public FlashPathPoint( FlashVector point, FlashPointType type )
		{
			this.point = point;
			this.type = type;
		}

		public FlashVector Point
		{
			get
			{
				return this.point;
			}
		}

		public FlashPointType Type
		{
			get
			{
				return this.type;
			}
		}
	}
}
