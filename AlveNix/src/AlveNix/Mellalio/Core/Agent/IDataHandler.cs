using AlveNix.Mellalio.Core.Agent;
using System.Threading.Tasks;

namespace AlveNix.Mellalio.Core.Agent {
	public interface ISender {
		/// <summary>
		/// Returns a Task so callers can await the send before reusing the data.
		/// </summary>
		Task Send (ICopyable data, bool lengthVariable);
	}

	public interface IDataHandler {
		/// <summary>
		/// State is the object that was given to Subscribe, passed back unchanged.
		/// </summary>
		void HandleData (MemBlock b, ISender return_path, PType ptype, object state);
	}

	public interface ICopyable {
		/// <summary>
		/// Returns the count written; dest must hold Length bytes past offset.
		/// </summary>
		int CopyTo (byte[] dest, int offset);

		int Length { get; }
	}

	public interface ISource {
		void Subscribe (IDataHandler h, object state);
		void Unsubscribe (IDataHandler h);
	}
}
