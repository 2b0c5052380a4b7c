using Xunit;

namespace torsaFen.Tests
{
    public class LinkTests
    {
        [Fact]
        public void ConnectWithASavedUavAndDisconnect()
        {
            using (var vehicle = new Vehicle())
            {
                var view = TestEnvironment.OpenMainView();
                try
                {
                    vehicle.Connect(view);
                    Assert.True(view.IsConnected);
                    Assert.True(TestEnvironment.WaitFor(() => MainView.MavConnection.CurrentState.VehiclePositionAlt.isValid()));
                    TestEnvironment.FindItem(view, "BTN_Connect").PerformClick();
                    Assert.True(TestEnvironment.WaitFor(() => !view.IsConnected));
                }
                finally { TestEnvironment.Close(view); }
            }
        }
    }
}
