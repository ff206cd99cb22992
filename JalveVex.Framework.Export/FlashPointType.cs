namespace JalveVex.Framework.Export
{
	//kind of a flash path point: a move, a straight line, or a Bezier control or anchor
	public enum FlashPointType
	{
		MovePoint,
		LinePoint,
		Bezier
	}
}
