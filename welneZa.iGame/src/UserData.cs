/*
 * Pairs a roaming-data name with its bytes, both set by the constructor.
 */
namespace welneZa.iGame {
	// 一条漫游数据
	public class UserData {
		public string Name { get; private set; }
		public byte[] Data { get; private set; }

		public UserData(string name, byte[] data) {
			Name = name;
			Data = data;
		}
	}
}
