using Microsoft.Win32;
using System.Reflection;
using Xunit;

namespace AuthRequest.Tests
{
    public class ProgramTests
    {
        const string Key = @"HKEY_CURRENT_USER\Software\Computer Anwendungen Calvemex\";

        static (int, object) Run(string product, params string[] args)
        {
            Registry.SetValue(Key + product, "GetRequest", "stale");
            var retval = (int)Assembly.Load("AuthRequest").EntryPoint.Invoke(null, new object[] { args });
            return (retval, Registry.GetValue(Key + product, "GetRequest", null));
        }

        [Fact]
        public void WrongArgumentCountStoresNoCall()
        {
            Assert.Equal((0, (object)"NoCall"), Run("", "Prod", "a=1"));
        }
    }
}
