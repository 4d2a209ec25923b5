// Stand-in for Unity's Android Java bridge, here the phone's Java side of the ad and offer SDK that MyTapjoy
// calls. Every call is printed; getTapPoints answers 0 (no points earned), so nothing is unlocked by it.
using System;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string className;
		public AndroidJavaObject(string className) { this.className = className; }
		public void Call(string methodName, params object[] args)
		{
			Console.WriteLine("[Java] " + className + "." + methodName + "(" + string.Join(", ", args.Select(a => a?.ToString())) + ")");
		}
		public T Call<T>(string methodName, params object[] args)
		{
			Call(methodName, args);
			return methodName == "getTapPoints" ? (T)(object)0 : default(T);
		}
		public T GetStatic<T>(string fieldName) where T : class
		{
			return new AndroidJavaObject(className + "." + fieldName) as T;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
