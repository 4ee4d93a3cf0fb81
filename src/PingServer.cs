/*
 * Picks the game server for the menu by measuring round-trip time to five servers. Start builds a
 * compressor, opens one ClientUDP per address and starts a background thread that sends PING to
 * each server in turn every half second. The thread stores the elapsed milliseconds and a number
 * parsed from each reply in shared fields. Every 0.2 s, Update refreshes the timestamp that keeps
 * the thread alive. It then copies into MenuControler.serverIP the address whose ping is strictly
 * lowest, if that server's parsed number is under 300.
 */
using UnityEngine;
using System.Threading;
using System.Text;
using System.Diagnostics;

public class PingServer : MonoBehaviour {

	ClientUDP clientUDP1;
	Thread _t1;
	
	ClientUDP clientUDP2;
	ClientUDP clientUDP3;
	ClientUDP clientUDP4;
	ClientUDP clientUDP5;
	
	public Compressor.CompressorTree compress;

	// The regions' servers: Europe, USA, Asia, Brazil, India.
	public string[] serverAddresses={"203.0.113.10","203.0.113.20","203.0.113.30","203.0.113.40","203.0.113.50"};
		
	bool t1Enabled;
	long timeThread;

	float dt=0;
	
	/// <summary>
	/// 9999 marks an unknown or failed ping, and it never wins the comparison in Update against a
	/// real measurement.
	/// </summary>
	int pingEurope=9999;
	int pingAsia=9999;
	int pingBrazil=9999;
	int pingUSA=9999;
	int pingIndia=9999;
	
	/// <summary>
	/// Numbers parsed from each reply; starting at 9999 keeps a server from being chosen until it
	/// has answered once.
	/// </summary>
	int nbEurope=9999;
	int nbAsia=9999;
	int nbBrazil=9999;
	int nbUSA=9999;
	int nbIndia=9999;
	
	void Start () {
	
		compress=new Compressor.CompressorTree();
		compress.Build("1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ.*@- |_+,!&%=/#;?()786;192736;0;192711;224;-2;21;1;3;100;1;0#147;92878;0;105878;0;0;0;1;0;100;0;0#412;271216;0;139784;0;0;0;1;0;100;0;0#627;164216;0;279216;0;0;0;1;0;100;0;0#952;99878;0;210122;0;0;0;1;0;100;0;0#806;193122;0;27761;0;0;0;1;0;100;0;0#664;250405;0;259405;0;0;0;1;0;100;0;0#429;146878;0;280878;0;0;0;1;0;100;0;0#518;186878;0;291878;0;0;0;1;0;100;0;0#122;279878;0;273122;0;0;0;1;0;100;0;0#304;151122;0;263122;0;0;0;1;0;100;0;0#98;112779;0;309779;0;0;0;1;0;100;0;0#576;126779;0;76221;0;0;0;1;0;100;0;0#882;24221;0;205779;0;0;0;1;0;100;0;0#486;171221;0;35221;0;0;0;1;0;100;0;0#587;340872;0;230872;0;0;0;1;0;100;0;0#187;329779;0;237779;0;0;0;1;0;100;0;0#693;233559;0;341441;0;0;0;1;0;100;0;0#588;302221;0;164779;0;0;0;1;0;100;0;0#422;235868;0;277132;0;0;0;1;0;100;0;0#182;236221;0;329779;0;0;0;1;0;100;0;0#853;206439;0;315439;0;0;0;1;0;100;0;0#534;59439;0;174561;0;0;0;1;0;100;0;0#894;266561;0;253561;0;0;0;1;0;100;0;0#155;182561;0;194439;0;0;0;1;0;100;0;0#308;86024;0;147976;0;0;0;1;0;100;0;0#917;135829;0;188829;0;0;0;1;0;100;0;0#11;100024;0;184976;0;0;0;1;0;100;0;0#389;123171;0;147829;0;0;0;1;0;100;0;0#986;224976;0;93024;0;0;0;1;0;100;0;0#126;245442;0;329558;0;0;0;1;0;100;0;0#224;136209;0;72791;0;0;0;1;0;100;0;0#961;202944;0;64056;0;0;0;1;0;100;0;0#326;275791;0;132791;0;0;0;1;0;100;0;0#840;319056;0;125944;0;0;0;1;0;100;0;0#551;308209;0;225791;0;0;0;1;0;100;0;0#971;197791;0;332791;0;0;0;1;0;100;0;0#552;174791;0;140791;0;0;0;1;0;100;0;0#************************************************");
		
		clientUDP1=new ClientUDP(serverAddresses[0],9300);
		clientUDP1.ConnectToServer(1000);
		
		clientUDP2=new ClientUDP(serverAddresses[1],9300);
		clientUDP2.ConnectToServer(1000);
		
		clientUDP3=new ClientUDP(serverAddresses[2],9300);
		clientUDP3.ConnectToServer(1000);
		
		clientUDP4=new ClientUDP(serverAddresses[3],9300);
		clientUDP4.ConnectToServer(1000);
		
		clientUDP5=new ClientUDP(serverAddresses[4],9300);
		clientUDP5.ConnectToServer(1000);
		
		
		t1Enabled=true;
		_t1=new Thread(new ThreadStart(threadSocketUDP));
		_t1.Start();
	}
		
	void Update () {
		
		dt+=Time.deltaTime;
		if(dt>0.2f) {
			dt=0;
			// Refreshing this keeps threadSocketUDP running, and the thread stops itself once more
			// than a second passes without a refresh.
			timeThread=System.DateTime.UtcNow.Ticks;
			
			// A reply under 1 ms truncates to 0, which would beat every real ping, so it is
			// treated as unknown: 0.7 ms gives (int)0.7 = 0, then 9999.
			if(pingEurope==0){
				pingEurope=9999;	
			}
			if(pingAsia==0){
				pingAsia=9999;	
			}
			if(pingBrazil==0){
				pingBrazil=9999;	
			}
			if(pingUSA==0){
				pingUSA=9999;	
			}
			if(pingIndia==0){
				pingIndia=9999;	
			}
			
			// A server wins only with a strict minimum: with Europe and USA both at 40 ms no
			// branch matches and serverIP keeps its previous value, as it does when all five are
			// 9999.
			if(pingEurope<pingAsia && pingEurope<pingBrazil && pingEurope<pingUSA && pingEurope<pingIndia && nbEurope<300){
				MenuControler.serverIP=serverAddresses[0];	
			}else if(pingUSA<pingAsia && pingUSA<pingBrazil && pingUSA<pingEurope && pingUSA<pingIndia && nbUSA<300){
				MenuControler.serverIP=serverAddresses[1];					
			}else if(pingAsia<pingEurope && pingAsia<pingBrazil && pingAsia<pingUSA && pingAsia<pingIndia && nbAsia<300){
				MenuControler.serverIP=serverAddresses[2];					
			}else if(pingBrazil<pingEurope && pingBrazil<pingAsia && pingBrazil<pingUSA && pingBrazil<pingIndia && nbBrazil<300){
				MenuControler.serverIP=serverAddresses[3];					
			}else if(pingIndia<pingEurope && pingIndia<pingAsia && pingIndia<pingUSA && pingIndia<pingBrazil && nbIndia<300){
				MenuControler.serverIP=serverAddresses[4];					
			}
		}
	}
	
	void threadSocketUDP(){
		
		var sw = Stopwatch.StartNew();
		
		byte[] send = Encoding.ASCII.GetBytes("PING");
		
		string str;
		
		timeThread=System.DateTime.UtcNow.Ticks;
        while(t1Enabled) {
			// The loop ends 1 second after timeThread was last refreshed.
			if((System.DateTime.UtcNow.Ticks- timeThread)>System.TimeSpan.TicksPerSecond){
				t1Enabled=false;
			}else{
				// Each exchange is timed on its own, so ms includes whatever waiting ExchangeData
				// does before it returns.
				sw.Reset();
				sw.Start();
					byte[] getData=clientUDP1.ExchangeData(send);
				sw.Stop();	
				double ms = sw.Elapsed.TotalMilliseconds;
				
				str = Encoding.UTF8.GetString(getData,0,getData.Length);
				
				// A reply starting with KO counts as a failure; otherwise TryParse stores the
				// number, or 0 if the text is not an integer, and 0 passes the under-300 check.
				if(str.StartsWith("KO")){
					pingEurope=9999;
				}else{
					pingEurope=(int)ms;
					int.TryParse(str,out nbEurope);
				}
				
				/////EXCHANGE DATA
				
				sw.Reset();
				sw.Start();
					// Servers are probed in the order Europe, India, USA, Asia, Brazil, and each
					// field is updated as soon as its own reply arrives.
					getData=clientUDP5.ExchangeData(send);
				sw.Stop();	
				ms = sw.Elapsed.TotalMilliseconds;
				
				str = Encoding.UTF8.GetString(getData,0,getData.Length);
				
				if(str.StartsWith("KO")){
					pingIndia=9999;
				}else{
					pingIndia=(int)ms;
					int.TryParse(str,out nbIndia);
				}
				
				sw.Reset();
				sw.Start();
					getData=clientUDP2.ExchangeData(send);
				sw.Stop();	
				ms = sw.Elapsed.TotalMilliseconds;
				
				str = Encoding.UTF8.GetString(getData,0,getData.Length);
				
				if(str.StartsWith("KO")){
					pingUSA=9999;
				}else{
					pingUSA=(int)ms;
					int.TryParse(str,out nbUSA);
				}
				
				sw.Reset();
				sw.Start();
					getData=clientUDP3.ExchangeData(send);
				sw.Stop();	
				ms = sw.Elapsed.TotalMilliseconds;
				
				str = Encoding.UTF8.GetString(getData,0,getData.Length);
				
				if(str.StartsWith("KO")){
					pingAsia=9999;
				}else{
					pingAsia=(int)ms;
					int.TryParse(str,out nbAsia);
				}
				
				/////EXCHANGE DATA
				
				sw.Reset();
				sw.Start();
					getData=clientUDP4.ExchangeData(send);
				sw.Stop();	
				ms = sw.Elapsed.TotalMilliseconds;
				
				str = Encoding.UTF8.GetString(getData,0,getData.Length);
				
				if(str.StartsWith("KO")){
					pingBrazil=9999;
				}else{
					pingBrazil=(int)ms;
					int.TryParse(str,out nbBrazil);
				}
				// With five exchanges followed by this pause, each server is probed about every
				// half second plus the time of the exchanges.
				Thread.Sleep(500);
			}
		}
	}
}
