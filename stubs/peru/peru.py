#!/usr/bin/env python3
"""Stand-in for the 'Peru' product service that PeruAsin.cs queries (a remote XML service that is
gone). It serves the service's query over plain HTTP on 127.0.0.1; the site's process reaches it
through its http_proxy setting, so the query keeps its own address. The code in the query's
AsinSearch parameter is looked up in a product list (products.xml beside this file, or the file
given with --products): a known code gets its ProductInfo/Details document, an unknown one a
ProductInfo/ErrorMsg document.

    python3 peru.py --port 8082 [--products products.xml]
"""
import argparse
import os
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


def answer(products, code):
    info = ET.Element("ProductInfo")
    product = products.find("Details[@asin='%s']" % code) if code.isalnum() else None
    if product is None:
        ET.SubElement(info, "ErrorMsg").text = "There are no exact matches for the search: " + code
    else:
        details = ET.SubElement(info, "Details", url=product.get("url", ""))
        details.extend(list(product))
    return b'<?xml version="1.0" encoding="utf-8"?>' + ET.tostring(info, encoding="utf-8")


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--products", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "products.xml"))
    args = parser.parse_args()

    class Handler(BaseHTTPRequestHandler):
        def do_GET(self):
            query = parse_qs(urlsplit(self.path).query)
            body = answer(ET.parse(args.products).getroot(), query.get("AsinSearch", [""])[0])
            self.send_response(200)
            self.send_header("Content-Type", "text/xml; charset=utf-8")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def log_message(self, format, *values):
            pass

    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
