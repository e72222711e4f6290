public partial class AastraEventPage {
}
