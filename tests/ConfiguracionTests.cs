using Configuracion;
using Xunit;

namespace Tests
{
    public class ConfiguracionTests
    {
        [Fact]
        public void UnreadableSettingsGiveNull()
        {
            Assert.Null(Instancia.GetInstance("missing.json").GetDatos("missing.json"));
        }
    }
}
