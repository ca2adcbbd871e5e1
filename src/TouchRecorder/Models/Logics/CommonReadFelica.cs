/*
 * Reads a contactless card's IDm through the FelicaDotNet reader. It opens the device, polls up to
 * PollingCount times and returns the first IDm found in Result; otherwise it returns a message
 * saying why nothing was read.
 */
using System;
using FelicaDotNet;
using TouchRecorder.Models.DbAccess;
using TouchRecorder.Models.Interface;

namespace TouchRecorder.Models.Logics
{
	public class CommonReadFelica
	{
		#region ロジック

		public struct Parameter
		{
			public int? PollingCount { get; set; }
		}

		public struct Result
		{
			public string Idm { get; set; }
		}

		public IResponse DoProcess(IRequest _request)
		{
			var parameter = (Parameter)_request.Parameter;
			IResponse response = new Response();
			var result = new Result();

			Felica felica = null;
			try { felica = new Felica(); }
			catch (Exception)
			{
				if (felica != null) felica.Dispose();
				response.Message = "NFCポートソフトウェア（デバイスドライバー）がインストールされていません。";
				return response;
			}
			// Every exit path from here on disposes the reader before returning.
			if (!felica.Open())
			{
				felica.Dispose();
				response.Message = "カードリーダーが接続されていないか、認識されていません。";
				return response;
			}
			felica.PollingTimeOut = 101;

			// A null PollingCount means one attempt; a count of zero or less skips polling and
			// falls straight to the timeout message.
			for (int i = 0; i < (parameter.PollingCount ?? 1); i++)
			{
				var cardInfo = felica.PollingAndGetCardInformation();
				if (cardInfo != null)
				{
					result.Idm = cardInfo.IDm;
					felica.Dispose();
					response.Result = result;
					response.Message = "カード読取が成功しました。";
					response.IsSucceed = true;
					return response;
				}
			}
			felica.Dispose();
			response.Message = "カード読取処理がタイムアウトしました。";
			return response;
		}
		#endregion
	}
}
