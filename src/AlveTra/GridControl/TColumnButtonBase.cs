/*
 * No-op base for column header buttons; TColumn sets its visibility, field type and position, then
 * disposes it.
 */
namespace AlveTra.GridControl
{
	public class TColumnButtonBase
	{
		public TColumnButtonBase() { }
		public virtual bool ButtonVisible { get; set; }
		public virtual int FieldType { get; set; }
		public virtual void Dispose() { }

		public virtual void SetNewPosition(int x, int y, int w, int h) { }
	}
}
