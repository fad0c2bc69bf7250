namespace Velvario.HPV_Solo.Screens.Task_Usage
{
    public class Zoom
	{
		#region Мои поля

		/// <summary>
		/// Held by reference, so this shares the caller's UnitUsage instance.
		/// </summary>
		private UnitUsage unit;

		#endregion

		/// <param name="unit"><see cref="UnitUsage"/>, masuraing scale on Time Chart</param>
		public Zoom(UnitUsage unit)
		{
			this.unit = unit;
		}
	}
}
