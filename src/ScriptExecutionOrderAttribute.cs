using System;

namespace TalvoVia
{
	/// <summary>
	/// Gives a behaviour class its place in the frame's update order: lower values run earlier.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class ScriptExecutionOrderAttribute : Attribute
	{
		public readonly int order;

		public ScriptExecutionOrderAttribute(eScriptExecutionOrder order)
		{
			this.order = (int)order;
		}
	}
}
