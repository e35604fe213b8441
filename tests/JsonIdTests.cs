/*
 * Checks the JSON layer by parsing text into JSONPropertyBag, reading values back through the
 * typed getters and writing bags out again, compared against hand-written expected text. Each
 * reader test stores one value in several forms (its text, the struct, the class, or a bag parsed
 * from its JSON) and expects every form to read back equal. It then covers null, missing and
 * wrong-typed entries: the Try getters report false there, and the array getters fill in defaults.
 * The fixtures kId, sm_id and sm_name are static so that the same id and name appear in both
 * inputs and expected strings.
 */
using System;
using System.Collections;
using System.Xml;
using MongoDB.Bson;
using Quavolia.Common.Network;
using Quavolia.Common.Serialization;
using Quavolia.SotA.Operations;
using ShroudDatabase;
using Xunit;

/// <summary>
/// MiniJSON, JSONPropertyBag and the readers in Quavolia/Common/Network, the database ids and the
/// enum extensions.
/// </summary>
public class JsonIdTests
{
    /// <summary>
    /// Used both as id text inside JSON inputs and inside expected output strings, such as the
    /// serialized CharName.
    /// </summary>
    private const string kId = "5f1e2d3c4b5a697887766554";
    private static readonly MongoObjectId sm_id = new MongoObjectId(kId);
    /// <summary>
    /// Female appears as the final 1 in the CharName text "id,Ann,Lee,1" that the tests expect.
    /// </summary>
    private static readonly CharName sm_name = new CharName { CharacterId = sm_id, FirstName = "Ann", LastName = "Lee", Gender = CharacterGender.Female };

    // Nested objects, arrays, numbers, booleans, null and DATA(...) parse into a bag and come
    // back as the same text.
    [Fact]
    public void JsonTextRoundTripsThroughBag()
    {
        // DATA(100;j`00!!) holds the bytes 1, 2, 3 (one full group) and 250 (a short group).
        string json = "{\"name\":\"a \\\"q\\\"\",\"n\":-12.5,\"ok\":true,\"no\":false,\"nil\":null,"
            + "\"list\":[1,\"two\",[3],{\"k\":4}],\"obj\":{\"inner\":{\"x\":0.25}},\"data\":DATA(100;j`00!!)}";

        // Every number parses as double, so list[0] comes back as 1.0 even though it was written
        // as 1.
        var bag = new JSONPropertyBag(json);

        Assert.Equal("a \"q\"", bag.GetValueAsString("name"));
        Assert.Equal(-12.5, bag["n"]);
        Assert.Equal(true, bag["ok"]);
        Assert.Null(bag["nil"]);
        var list = (IList)bag["list"];
        Assert.Equal(new object[] { 1.0, "two" }, new[] { list[0], list[1] });
        Assert.Equal(0.25, bag.GetValueAsJSONPropertyBag("obj").GetValueAsJSONPropertyBag("inner")["x"]);
        var data = (DataBuffer)bag["data"];
        Assert.Equal(new byte[] { 1, 2, 3, 250 }, data.ToArray());
        // The writer reproduces the input exactly: keys keep their order, -12.5 and 0.25 print
        // unchanged, and the decoded quotes are escaped again.
        Assert.Equal(json, bag.ToString());
    }

    [Fact]
    public void BadJsonThrows()
    {
        foreach (string bad in new[] { "", "{\"a\":1", "{\"a", "{\"a\" 1}", "{\"a\":x}", "{\"a\":\"\\u00\"}" })
        {
            Assert.ThrowsAny<Exception>(() => new JSONPropertyBag(bad));
        }
        // Valid JSON that is not an object is refused by the bag.
        Assert.Throws<FormatException>(() => new JSONPropertyBag("[1,2]"));
        // Null input is refused with ArgumentNullException rather than treated as empty text.
        Assert.Throws<ArgumentNullException>(() => MiniJSON.jsonDecode((string)null));
    }

    [Fact]
    public void MiniJsonValueForms()
    {
        // Exponents go through double.Parse; escapes decode; an Int64 outside Int32 comes back as text.
        var bag = new JSONPropertyBag("{\"e\":1.5e2,\"neg\":-0.05,\"pi\":3.14159265358979,\"lat\":48.8566140001,\"u\":\"\\u00e9\\t\",\"7\":1,\"\u0663\":2}");
        // 1.5e2 reads as 150.0; the long decimals below check that parsing keeps full double
        // precision.
        Assert.Equal(150.0, bag["e"]);
        Assert.Equal(-0.05, bag["neg"]);
        Assert.Equal(3.14159265358979, bag["pi"]);
        Assert.Equal(48.8566140001, bag["lat"]);
        Assert.Equal("\u00e9\t", bag["u"]);
        // A key made of a single non-ASCII character is found again by the same string.
        Assert.Equal(2.0, bag["\u0663"]);

        var written = new JSONPropertyBag
        {
            { "l", 3000000000L }, { "i", -7 }, { "f", 1.23456f }, { "c", "\u0001/" }, { "k", CharacterGender.Neuter }, { "h", sm_name }
        };
        Assert.Equal("{\"l\":\"3000000000\",\"i\":-7,\"f\":1.2346,\"c\":\"\\u0001/\",\"k\":2,\"h\":\"" + kId + ",Ann,Lee,1\"}", written.ToString());

        // DATA(...) keeps every length: 0, a short group of one or two bytes, and whole groups.
        for (int len = 0; len <= 7; len++)
        {
            var buffer = new DataBuffer(len);
            buffer.SetLength(len);
            for (int i = 0; i < len; i++)
            {
                // Byte i is 255 - 37*i, so length 7 writes 255, 218, 181, 144, 107, 70, 33. All of
                // these differ, so a lost or shifted byte fails the compare.
                buffer.GetBufferSegment()[i] = (byte)(255 - 37 * i);
            }
            // Writes a bag holding the buffer out to text, then parses that text again before
            // reading "d" back.
            var back = (DataBuffer)new JSONPropertyBag(new JSONPropertyBag { { "d", buffer } }.ToString())["d"];
            Assert.Equal(buffer.ToArray(), back.ToArray());
        }

        // Short keys are shared through a string cache; each must still come back as written.
        string[] keys = { "a", "ab", "abc", "abcd", "b", "ba", "abd", "aa", "abcde" };
        for (int round = 0; round < 3; round++)
        {
            // Builds {"a":0,"ab":0,...} from the keys. Across the three rounds the keys go in
            // forward, reversed and forward order, so keys sharing a prefix are met in both
            // orders.
            var parsed = new JSONPropertyBag("{\"" + string.Join("\":0,\"", keys) + "\":0}");
            // Also shows that Keys keeps the keys in the order they were written.
            Assert.Equal(keys, parsed.Keys);
            Array.Reverse(keys);
        }
    }

    [Fact]
    public void BagGettersAcceptDecodedForms()
    {
        var bag = new JSONPropertyBag("{\"name\":\"Female\",\"num\":2,\"text\":\"1\",\"ts\":\"1.02:03:04\",\"nil\":null,\"arr\":[1,2],\"d\":2.5}");
        // A TimeSpan stored directly sits beside the text form under "ts", so GetValueAsTimeSpan
        // is exercised on both.
        bag["span"] = TimeSpan.FromSeconds(5);

        // The enum getter accepts a name, a number (2 is Neuter) or a number in text ("1" is
        // Female). A missing key gives Male.
        Assert.Equal(CharacterGender.Female, bag.GetValueAsEnum<CharacterGender>("name"));
        Assert.Equal(CharacterGender.Neuter, bag.GetValueAsEnum<CharacterGender>("num"));
        Assert.Equal(CharacterGender.Female, bag.GetValueAsEnum<CharacterGender>("text"));
        Assert.Equal(CharacterGender.Male, bag.GetValueAsEnum<CharacterGender>("missing"));
        Assert.Equal(2, bag.GetValueAsInt32("num"));
        // Null reads as 0, and a double read as a string gives its text, "2.5".
        Assert.Equal(0, bag.GetValueAsInt32("nil"));
        Assert.Equal("2.5", bag.GetValueAsString("d"));
        Assert.Null(bag.GetValueAsString("missing"));
        // Text in TimeSpan's d.hh:mm:ss form: 1.02:03:04 is 1 day, 2 h, 3 min and 4 s. A missing
        // key gives Zero.
        Assert.Equal(new TimeSpan(1, 2, 3, 4), bag.GetValueAsTimeSpan("ts"));
        Assert.Equal(TimeSpan.FromSeconds(5), bag.GetValueAsTimeSpan("span"));
        Assert.Equal(TimeSpan.Zero, bag.GetValueAsTimeSpan("missing"));
        Assert.Null(bag.GetValueAsJSONPropertyBag("nil"));

        Converter<object, int> toInt = v => Convert.ToInt32(v);
        int? value;
        // TryGetValueAsNullable tells three cases apart: a value gives true and the converted
        // value, null gives true and null, and a missing key gives false.
        Assert.True(bag.TryGetValueAsNullable("num", toInt, out value) && value == 2);
        Assert.True(bag.TryGetValueAsNullable("nil", toInt, out value) && value == null);
        Assert.False(bag.TryGetValueAsNullable("missing", toInt, out value));
        int[] values;
        // Array reads follow the same pattern, and a value that is not an array (num) gives false.
        // GetValueAsArray on a missing key returns null.
        Assert.True(bag.TryGetValueAsArray("arr", toInt, out values) && values[1] == 2);
        Assert.True(bag.TryGetValueAsArray("nil", toInt, out values) && values == null);
        Assert.False(bag.TryGetValueAsArray("num", toInt, out values));
        Assert.Null(bag.GetValueAsArray("missing", toInt));
    }

    [Fact]
    public void CharNameReaderForms()
    {
        // The three-part text has no gender and reads as Male; "a,b" has too few parts to read as
        // a name.
        var bag = new JSONPropertyBag("{\"s\":\"" + kId + ",Ann,Lee,1\",\"three\":\"" + kId + ",Ann,Lee\",\"short\":\"a,b\",\"nil\":null,\"arr\":[\"" + kId + ",Ann,Lee,1\"]}");
        bag["struct"] = sm_name;
        bag["cls"] = (CharNameClass)sm_name;

        // The text, struct and class forms must all read to the same name, including through the
        // nullable getter.
        foreach (string key in new[] { "s", "struct", "cls" })
        {
            Assert.Equal(sm_name, bag.GetValueAsCharName(key));
            Assert.Equal((CharName?)sm_name, bag.GetValueAsNullableCharName(key));
        }
        Assert.Equal(CharacterGender.Male, bag.GetValueAsCharName("three").Gender);
        CharName value;
        Assert.False(bag.TryGetValueAsCharName("short", out value));
        // A JSON null is not a name: the Try getter gives false and the nullable getter gives
        // null.
        Assert.False(bag.TryGetValueAsCharName("nil", out value));
        Assert.Null(bag.GetValueAsNullableCharName("nil"));
        Assert.Equal(new[] { sm_name }, bag.GetValueAsCharNameArray("arr"));
    }

    [Fact]
    public void MongoObjectIdReaderForms()
    {
        var bag = new JSONPropertyBag("{\"s\":\"" + kId + "\",\"num\":5,\"nil\":null,\"arr\":[\"" + kId + "\",null,5]}");
        bag["obj"] = ObjectId.Parse(kId);
        bag["m"] = sm_id;

        // The id reads the same from its text, from a BSON ObjectId with the same value, and from
        // a MongoObjectId.
        foreach (string key in new[] { "s", "obj", "m" })
        {
            Assert.Equal(sm_id, bag.GetValueAsMongoObjectId(key));
        }
        MongoObjectId value;
        // A number is not accepted as an id.
        Assert.False(bag.TryGetValueAsMongoObjectId("num", out value));
        Assert.Equal((MongoObjectId?)sm_id, bag.GetValueAsNullableMongoObjectId("s"));
        Assert.Equal((MongoObjectId?)sm_id, bag.GetValueAsNullableMongoObjectId("obj"));
        Assert.Null(bag.GetValueAsNullableMongoObjectId("nil"));
        // Inside arrays, null and 5 both become default ids in the plain array, and null in the
        // nullable array.
        Assert.Equal(new[] { sm_id, default(MongoObjectId), default(MongoObjectId) }, bag.GetValueAsMongoObjectIdArray("arr"));
        Assert.Equal(new MongoObjectId?[] { sm_id, null, null }, bag.GetValueAsNullableMongoObjectIdArray("arr"));
        MongoObjectId[] ids;
        // A null array counts as found with a null result; a single id is not an array.
        Assert.True(bag.TryGetValueAsMongoObjectIdArray("nil", out ids) && ids == null);
        Assert.False(bag.TryGetValueAsMongoObjectIdArray("s", out ids));
    }

    [Fact]
    public void PlotIdAndSceneIdReaderForms()
    {
        var plot = new PlotId("plot-7");
        var scene = new SceneId("Town", "Siege");
        var bag = new JSONPropertyBag("{\"p\":\"plot-7\",\"s\":\"Town/Siege\",\"bare\":\"Town/\",\"nil\":null,\"num\":1,"
            + "\"pa\":[\"plot-7\",\"\",1],\"sa\":[\"Town/Siege\",\"\",1]}");
        bag["pStruct"] = plot;
        bag["pCls"] = (PlotIdClass)plot;
        bag["sStruct"] = scene;
        bag["sCls"] = (SceneIdClass)scene;

        foreach (string key in new[] { "p", "pStruct", "pCls" })
        {
            Assert.Equal(plot, bag.GetValueAsPlotId(key));
            Assert.Equal((PlotId?)plot, bag.GetValueAsNullablePlotId(key));
        }
        foreach (string key in new[] { "s", "sStruct", "sCls" })
        {
            Assert.Equal(scene, bag.GetValueAsSceneId(key));
            Assert.Equal((SceneId?)scene, bag.GetValueAsNullableSceneId(key));
        }
        // Text ending in '/' reads as a scene with only a name, equal to new SceneId("Town").
        Assert.Equal(new SceneId("Town"), bag.GetValueAsSceneId("bare"));
        PlotId p;
        SceneId s;
        Assert.False(bag.TryGetValueAsPlotId("num", out p));
        Assert.False(bag.TryGetValueAsSceneId("num", out s));
        Assert.False(bag.TryGetValueAsSceneId("nil", out s));
        Assert.Null(bag.GetValueAsNullablePlotId("nil"));
        // Inside arrays, "" reads as Empty and the number 1 as the default value.
        Assert.Equal(new[] { plot, PlotId.Empty, default(PlotId) }, bag.GetValueAsPlotIdArray("pa"));
        Assert.Equal(new[] { scene, SceneId.Empty, default(SceneId) }, bag.GetValueAsSceneIdArray("sa"));
        PlotId[] plots;
        // As with the other array reads, null is found with a null result, while a missing key or
        // a non-array value gives false.
        Assert.True(bag.TryGetValueAsPlotIdArray("nil", out plots) && plots == null);
        Assert.False(bag.TryGetValueAsPlotIdArray("missing", out plots));
        Assert.False(bag.TryGetValueAsPlotIdArray("p", out plots));
    }

    [Fact]
    public void PlotRefAndUserStatReaderForms()
    {
        var plotRef = new PlotRef(new SceneId("Town"), new PlotId("plot-7"), sm_id);
        var bag = new JSONPropertyBag("{\"num\":1,\"bad\":\"not json\",\"nil\":null}");
        // PlotRef is read from its ToString text, from the struct, and from a bag parsed from
        // ToJSON's output; a number is refused.
        bag["text"] = plotRef.ToString();
        bag["ref"] = plotRef;
        bag["bag"] = new JSONPropertyBag(PlotRefExt.ToJSON(plotRef).ToString());
        foreach (string key in new[] { "text", "ref", "bag" })
        {
            Assert.Equal(plotRef, bag.GetValueAsPlotRef(key));
        }
        PlotRef r;
        Assert.False(bag.TryGetValueAsPlotRef("num", out r));

        var stat = new UserStat { Id = (UserStatId)3, Value = 7 };
        // The stat is stored as Serialize's text, as the struct, and as a bag parsed from that
        // text, and each form reads back equal.
        bag["statText"] = UserStatExt.Serialize(stat);
        bag["stat"] = stat;
        bag["statBag"] = new JSONPropertyBag(UserStatExt.Serialize(stat));
        // The array mixes the text form, the struct, and unparsable text, which reads as the
        // default stat.
        bag["stats"] = new ArrayList { UserStatExt.Serialize(stat), stat, "not json" };
        foreach (string key in new[] { "statText", "stat", "statBag" })
        {
            Assert.Equal(stat, bag.GetValueAsUserStat(key));
        }
        UserStat u;
        // Text that does not parse still counts as found, with the default stat.
        Assert.True(bag.TryGetValueAsUserStat("bad", out u) && u.Equals(default(UserStat)));
        // Null counts as not found, unlike unparsable text.
        Assert.False(bag.TryGetValueAsUserStat("nil", out u));
        Assert.Equal(new[] { stat, stat, default(UserStat) }, bag.GetValueAsUserStatArray("stats"));
    }

    [Fact]
    public void VendorItemReaderForms()
    {
        var shelf = new VendorShelfItem
        {
            Id = sm_id, Item = new JSONPropertyBag { { "name", "Sword" } }, Price = 250, ListingCharName = sm_name, TimeRemaining = new TimeSpan(2, 3, 4, 5)
        };
        var sold = new VendorSoldItem
        {
            VendorId = 12, SceneId = new SceneId("Town", "Siege"), Item = new JSONPropertyBag { { "name", "Axe" } }, Proceeds = 99, BuyerName = "Bo", Kind = VendorSoldItem.eKind.Refund
        };
        var bag = new JSONPropertyBag();
        bag["shelfText"] = shelf.ToString();
        bag["shelf"] = shelf;
        bag["shelfBag"] = new JSONPropertyBag(shelf.ToString());
        bag["soldText"] = sold.ToString();
        bag["sold"] = sold;
        bag["soldBag"] = new JSONPropertyBag(sold.ToString());
        // The arrays are written to text and parsed again, so the array getters read parsed JSON
        // rather than the objects.
        bag["arrays"] = new JSONPropertyBag(new JSONPropertyBag { { "sh", new[] { shelf } }, { "so", new[] { sold } } }.ToString());

        // Form "" gives the keys "shelf" and "sold", which hold the objects themselves.
        foreach (string form in new[] { "Text", "", "Bag" })
        {
            VendorShelfItem s = bag.GetValueAsVendorShelfItem("shelf" + form);
            // Every field is compared, including TimeRemaining of 2 days 3:04:05, so each field
            // must survive all three forms.
            Assert.Equal(new object[] { sm_id, "{\"name\":\"Sword\"}", 250, sm_name, new TimeSpan(2, 3, 4, 5) },
                new object[] { s.Id, s.Item.ToString(), s.Price, s.ListingCharName, s.TimeRemaining });
            VendorSoldItem v = bag.GetValueAsVendorSoldItem("sold" + form);
            Assert.Equal(new object[] { 12, new SceneId("Town", "Siege"), "{\"name\":\"Axe\"}", 99, "Bo", VendorSoldItem.eKind.Refund },
                new object[] { v.VendorId, v.SceneId, v.Item.ToString(), v.Proceeds, v.BuyerName, v.Kind });
        }
        var arrays = bag.GetValueAsJSONPropertyBag("arrays");
        Assert.Equal(250, arrays.GetValueAsVendorShelfItemArray("sh")[0].Price);
        Assert.Equal(VendorSoldItem.eKind.Refund, arrays.GetValueAsVendorSoldItemArray("so")[0].Kind);
        // Text that does not parse gives an item with default fields (Price 0) rather than
        // throwing.
        Assert.Equal(0, new JSONPropertyBag { { "x", "{broken" } }.GetValueAsVendorShelfItem("x").Price);
    }

    // The ids round-trip through their text forms, SceneId also through XML.
    [Fact]
    public void IdsRoundTripThroughText()
    {
        // For CharName the JSON form is its comma text, which Parse reads back.
        string nameText = (string)sm_name.CreateJSONSerializableObject();
        Assert.Equal(sm_name, CharName.Parse(nameText));

        // A freshly generated id checks ToString and the text constructor against each other.
        MongoObjectId generated = MongoObjectId.GenerateNewId();
        Assert.Equal(generated, new MongoObjectId(generated.ToString()));

        var plot = new PlotId("plot-7");
        Assert.Equal(plot, PlotId.Parse(plot.ToString()));
        Assert.Equal(new PlotIdClass("plot-7"), new PlotIdClass(((PlotIdClass)plot).ToString()));

        var plotRef = new PlotRef(new SceneId("Town", "Siege"), plot, generated);
        Assert.Equal(plotRef, PlotRefExt.Parse(plotRef.ToString()));

        var doc = new XmlDocument();
        // Covers a name alone, a scenario that itself contains '/', and Empty. Each round-trips
        // through text, an XML element and an XML attribute.
        foreach (SceneId scene in new[] { new SceneId("Town"), new SceneId("Town", "Siege/North"), SceneId.Empty })
        {
            Assert.Equal(scene, SceneId.Parse(scene.ToString()));
            XmlElement elem = doc.CreateElement("scene").SerializeSceneIdToXml(scene);
            Assert.Equal(scene, ((XmlNode)elem).DeserializeSceneIdFromXml());
            XmlAttribute attr = doc.CreateAttribute("scene").SerializeSceneIdToXml(scene);
            Assert.Equal(scene, attr.DeserializeSceneIdFromXml());
        }
    }

    [Fact]
    public void IdRules()
    {
        // Ids compare by value whatever the letter case of their text, and keep the text given.
        var upper = new MongoObjectId(kId.ToUpperInvariant());
        // The ids are equal although their text differs in case, and ToString keeps the upper-case
        // text that was given.
        Assert.Equal(sm_id, upper);
        Assert.Equal(kId.ToUpperInvariant(), upper.ToString());
        // default and Empty are the same id, and text that is not an id throws.
        Assert.Equal(MongoObjectId.Empty, default(MongoObjectId));
        Assert.ThrowsAny<Exception>(() => new MongoObjectId("xyz"));

        // Empty ids map to null classes and back.
        Assert.Equal(PlotId.Empty, PlotId.Parse(""));
        // An empty PlotId casts to a null class, and a null class casts back to Empty. SceneId and
        // CharName below follow the same rule.
        Assert.Null((PlotIdClass)PlotId.Empty);
        Assert.Equal(PlotId.Empty, (PlotId)(PlotIdClass)null);
        // Ids of another type, or null, are not equal.
        Assert.False(new PlotId("plot-7").Equals(null) || new PlotId("plot-7").Equals("plot-7"));
        // Equals also fails between the struct and the class of the same id.
        Assert.False(new PlotIdClass("plot-7").Equals(new PlotId("plot-7")));
        Assert.Null((SceneIdClass)SceneId.Empty);
        Assert.Equal(SceneId.Empty, (SceneId)(SceneIdClass)null);
        Assert.Null((CharNameClass)CharName.Empty);

        // Scene text splits on the first '/'; an empty name is refused.
        Assert.Equal("b/c", SceneId.Parse("A/b/c").Scenario);
        Assert.Throws<ArgumentNullException>(() => SceneId.Parse("/x"));
        // Too few comma parts give Empty rather than an exception, but null text throws.
        Assert.Equal(CharName.Empty, CharName.Parse("a,b"));
        Assert.Throws<ArgumentNullException>(() => CharName.Parse(null));
        // The ids match and neither name has a last name, so the first names decide: A before B
        // gives -1.
        Assert.Equal(-1, new CharName { CharacterId = sm_id, FirstName = "A" }.CompareTo(new CharName { CharacterId = sm_id, FirstName = "B" }));
    }

    [Fact]
    public void EnumExtensions()
    {
        // IsLeader and IsOfficer are separate checks: Leader is not an officer, and InitiateWar
        // counts as leader.
        Assert.True(GuildUserPermissions.Leader.IsLeader());
        Assert.False(GuildUserPermissions.Leader.IsOfficer());
        Assert.True(GuildUserPermissions.Officer.IsOfficer());
        Assert.True(GuildUserPermissions.InitiateWar.IsLeader());
        Assert.False(GuildUserPermissions.None.IsOfficerOrLeader());
        Assert.True(PartyMemberPermissions.Leader.IsLeader());
        Assert.False(PartyMemberPermissions.None.IsLeader());

        // HasBitFlag needs every bit of the flag. 3 holds 1, 1 lacks part of 3, a zero flag is
        // always held, and 4 lacks 2.
        Assert.True(((PlotUserPermissions)3).HasBitFlag((PlotUserPermissions)1));
        Assert.False(((PlotUserPermissions)1).HasBitFlag((PlotUserPermissions)3));
        Assert.True(SceneStorageAccessPermissions.None.HasBitFlag(SceneStorageAccessPermissions.None));
        Assert.False(((SceneStorageAccessPermissions)4).HasBitFlag((SceneStorageAccessPermissions)2));

        // RoyalFounder counts as a founder; Adventurer does not.
        Assert.True(CharacterTitle.RoyalFounder.IsFounder());
        Assert.False(CharacterTitle.Adventurer.IsFounder());
    }
}
