/// <summary>
/// Calls the generic SerializeValue and SerializeList of both JSONSerializeIn and JSONSerializeOut
/// with int, double, float, string, bool, DateTime and long, so each of those methods has a
/// concrete call for each listed type. Every call gets an empty key, true as its last argument and
/// a throwaway local, and nothing reads the locals afterward.
/// </summary>
public class ForceJSONGenericCompliation
{
	public static void ForceCompile(JSONSerializeIn sin, JSONSerializeOut sout)
	{	
		int i = 0;
		double d = 0;
		float f = 0f;
		string s = string.Empty;
		bool b = true;
		long l = 0L;
		System.DateTime dt = UberNet.UtcNow;


		// Lists are typed as IList<T> because a ref argument must match its parameter type
		// exactly; a List<T> local would not compile when passed by ref to these SerializeList
		// calls.
		System.Collections.Generic.IList<int> li = new System.Collections.Generic.List<int>();
		System.Collections.Generic.IList<double> ld = new System.Collections.Generic.List<double>();
		System.Collections.Generic.IList<float> lf = new System.Collections.Generic.List<float>();
		System.Collections.Generic.IList<string> ls = new System.Collections.Generic.List<string>();
		System.Collections.Generic.IList<bool> lb = new System.Collections.Generic.List<bool>();
		System.Collections.Generic.IList<System.DateTime> ldt = new System.Collections.Generic.List<System.DateTime>();
		System.Collections.Generic.IList<long> ll = new System.Collections.Generic.List<long>();



		// The input calls run before the output calls, so the output serializer sees whatever the
		// input one left in the same locals.
		sin.SerializeValue<int>(string.Empty, ref i, true);
		sin.SerializeValue<double>(string.Empty, ref d, true);
		sin.SerializeValue<float>(string.Empty, ref f, true);
		sin.SerializeValue<string>(string.Empty, ref s, true);
		sin.SerializeValue<bool>(string.Empty, ref b, true);
		sin.SerializeValue<System.DateTime>(string.Empty, ref dt, true);
		sin.SerializeValue<long>(string.Empty, ref l, true);
		
		sout.SerializeValue<int>(string.Empty, ref i, true);
		sout.SerializeValue<double>(string.Empty, ref d, true);
		sout.SerializeValue<float>(string.Empty, ref f, true);
		sout.SerializeValue<string>(string.Empty, ref s, true);
		sout.SerializeValue<bool>(string.Empty, ref b, true);
		sout.SerializeValue<System.DateTime>(string.Empty, ref dt, true);
		sout.SerializeValue<long>(string.Empty, ref l, true);

		sin.SerializeList<int>(string.Empty, ref li, true);
		sin.SerializeList<double>(string.Empty, ref ld, true);
		sin.SerializeList<float>(string.Empty, ref lf, true);
		sin.SerializeList<string>(string.Empty, ref ls, true);
		sin.SerializeList<bool>(string.Empty, ref lb, true);
		sin.SerializeList<System.DateTime>(string.Empty, ref ldt, true);
		sin.SerializeList<long>(string.Empty, ref ll, true);

		sout.SerializeList<int>(string.Empty, ref li, true);
		sout.SerializeList<double>(string.Empty, ref ld, true);
		sout.SerializeList<float>(string.Empty, ref lf, true);
		sout.SerializeList<string>(string.Empty, ref ls, true);
		sout.SerializeList<bool>(string.Empty, ref lb, true);
		sout.SerializeList<System.DateTime>(string.Empty, ref ldt, true);
		sout.SerializeList<long>(string.Empty, ref ll, true);
	}
}
