namespace Placeholder { static class P { static void Main() { } } }
