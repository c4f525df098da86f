// A stand-in for the store's billing, not a store: it is ready at once and answers every purchase unpaid,
// unless a test's own call to SetPaid(true) makes it take payment.
using System;

namespace DORNETRO_Utils
{
	public class BRAVOLIA_IAP
	{
		static BRAVOLIA_IAP _api;

		public static BRAVOLIA_IAP Api
		{
			get
			{
				if (_api == null) _api = new BRAVOLIA_IAP();
				return _api;
			}
		}

		public bool isReady = true;
		bool paid;
		bool bought;

		public void SetPaid(bool paid)
		{
			this.paid = paid;
		}

		public bool IsBought()
		{
			return bought;
		}

		public static void Buy(Action<bool> onResult)
		{
			Api.bought |= Api.paid;
			onResult(Api.paid);
		}
	}
}
