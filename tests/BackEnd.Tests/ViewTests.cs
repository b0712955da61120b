/*
 * Requests the UserAccess index through the shared host and checks that it answers 200 with a page
 * carrying the User Access heading.
 */
namespace BackEnd.Tests
{
    [Collection("host")]
    public class ViewTests
    {
        private readonly BackEndHost _host;

        public ViewTests(BackEndHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task UserAccess_index_answers_its_view()
        {
            HttpResponseMessage response = await _host.Client.GetAsync("api/UserAccess");
            Assert.Equal(200, (int)response.StatusCode);
            Assert.Contains("<h1>User Access</h1>", await response.Content.ReadAsStringAsync());
        }
    }
}
