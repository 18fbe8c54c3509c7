/*
 * Base component with empty, overridable hooks for setup from video size, config strings and
 * camera info, per-frame camera buffers and teardown, plus an update event and a replaceable
 * results list.
 */
namespace SYROFEN.Components
{
	public class ARCom
	{
		private Coordinator.ARUpdateHandler arUpdateHandler = null;
		private System.Collections.ArrayList calcResults;

		/// <summary>
		/// Synchronized add and remove lock the instance, so concurrent subscriptions cannot lose
		/// handlers.
		/// </summary>
		public virtual event Coordinator.ARUpdateHandler ARUpdateEvent {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				arUpdateHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				arUpdateHandler -= value;
			}
		}

		public System.Collections.ArrayList CalcResults {
			get { return calcResults; }
			set { this.calcResults = value; }
 		}
		
		public virtual void Init(int vidWidth, int vidHeight, 
			string boardCfg, string actionCfg, Coordinator co, CamVideoInfo cam) 
		{
		}
		
		public virtual void OnCameraUpdate(byte[] buffer) { 			
		}
		
		public virtual void Destroy(Coordinator co) { 
		}
	}
}
