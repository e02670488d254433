// Placeholder until the example issue writes this program.
class Program
{
	static void Main() { }
}
