using System.Threading.Tasks;
using Xunit;

namespace IoT_Web.Tests
{
    [Collection("Lloc")]
    public class IniciTests
    {
        [Fact]
        public async Task ElLlocRespon()
        {
            var resposta = await Lloc.Navegador().GetAsync("/");
            Assert.NotEqual(502, (int)resposta.StatusCode);
            Assert.True(resposta.Headers.Contains("X-AspNetMvc-Version") || resposta.Headers.Contains("X-AspNet-Version"));
        }
    }
}
