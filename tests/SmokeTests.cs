using System.Linq;
using com.selvenex.services.mppa.datamodel;
using Xunit;
public class SmokeTests { [Fact] public void Runs() { using (var db = new MPPAEntities()) { Assert.Equal(0, db.Stations.Count(s => s.CardAcceptorID == "none")); } } }
